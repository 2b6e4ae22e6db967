// Stands in for Unity IAP (UnityEngine.Purchasing) and the phone's app store behind it. The store
// answers unpaid: every purchase fails with PaymentDeclined, unless a test's own call sets
// Stubs.Services.StoreStandIn.Paid = true. Each purchase is reported as "purchase: <id> ...".
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable }

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
		UserCancelledPurchase, PaymentDeclined, DuplicateTransaction, Unknown
	}

	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public enum PurchaseProcessingResult { Complete, Pending }

	public class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type) { this.id = id; storeSpecificId = id; this.type = type; }
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string localizedPriceString) { this.localizedPriceString = localizedPriceString; }
		public string localizedPriceString { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
			availableToPurchase = true;
		}
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		/// <summary>
		/// Every product is always available to buy here; in Unity IAP this flag comes from the
		/// store's answer and can be false.
		/// </summary>
		public bool availableToPurchase { get; private set; }
	}

	public class ProductCollection
	{
		readonly List<Product> all;
		internal ProductCollection(List<Product> all) { this.all = all; }
		public Product WithID(string id) { return all.FirstOrDefault(x => x.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
		public Product purchasedProduct { get; private set; }
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance() { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			definitions.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>The store knows every product the game adds; it answers at once.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var controller = new Stubs.Services.StoreStandIn.Controller(listener,
				builder.definitions.Select(d => new Product(d, new ProductMetadata(Stubs.Services.StoreStandIn.Price))).ToList());
			EngineHost.Call(() => listener.OnInitialized(controller));
		}
	}
}

namespace Stubs.Services
{
	using UnityEngine;
	using UnityEngine.Purchasing;

	/// <summary>The app store behind Unity IAP. Unpaid unless a test sets Paid.</summary>
	public static class StoreStandIn
	{
		/// <summary>Only tests set this; Install() puts it back to false.</summary>
		public static bool Paid;

		/// <summary>The price the store lists for every product.</summary>
		public static string Price = "$0.99";

		/// <summary>Product ids of completed purchases in this run.</summary>
		public static readonly List<string> Completed = new List<string>();

		/// <summary>Product ids of declined purchases in this run.</summary>
		public static readonly List<string> Declined = new List<string>();

		internal static void Reset()
		{
			Paid = false;
			Price = "$0.99";
			Completed.Clear();
			Declined.Clear();
		}

		internal class Controller : IStoreController
		{
			readonly IStoreListener listener;
			public ProductCollection products { get; private set; }

			public Controller(IStoreListener listener, List<Product> list)
			{
				this.listener = listener;
				products = new ProductCollection(list);
			}

			public void InitiatePurchase(Product product)
			{
				if (product == null || products.WithID(product.definition.id) == null)
				{
					EngineHost.Say("purchase: " + (product == null ? "?" : product.definition.id) + " failed (unknown product)");
					EngineHost.Call(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
					return;
				}
				string id = product.definition.id;
				if (!Paid)
				{
					Declined.Add(id);
					EngineHost.Say("purchase: " + id + " declined (store unpaid)");
					EngineHost.Call(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
					return;
				}
				Completed.Add(id);
				EngineHost.Say("purchase: " + id + " paid " + product.metadata.localizedPriceString);
				// The PurchaseProcessingResult that ProcessPurchase returns is dropped, so a
				// Pending answer changes nothing here. Unity IAP instead keeps a pending purchase
				// open until ConfirmPendingPurchase is called.
				EngineHost.Call(() => listener.ProcessPurchase(new PurchaseEventArgs(product)));
			}
		}
	}
}
