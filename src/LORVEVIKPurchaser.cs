using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Singleton over the app store (Unity IAP). Registers the store catalogue at start, buys a
/// product by its platform id and hands the outcome to GameManager.
/// </summary>
public class LORVEVIKPurchaser : Singleton<LORVEVIKPurchaser>, IStoreListener
{
    private IStoreController storeController;

    public void Start()
    {
        if (storeController == null)
        {
            InitializePurchasing();
        }
    }

    public void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance();

        // Every catalogue item is a consumable bought again and again.
        foreach (var item in IAPProduct.GetStoreItems())
        {
            builder.AddProduct(item.PlatformSpecificId, ProductType.Consumable);
        }

        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        return storeController != null;
    }

    public void BuyProductID(string productId)
    {
        if (!IsInitialized())
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
            return;
        }

        Product product = storeController.products.WithID(productId);

        if (product != null && product.availableToPurchase)
        {
            Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
            storeController.InitiatePurchase(product);
        }
        else
        {
            Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
        }
    }

    /// <summary>
    /// The store's entry for the product (price, availability), or null before the store has
    /// answered or for an unknown id.
    /// </summary>
    public Product GetProductInfo(string productId)
    {
        if (!IsInitialized())
        {
            return null;
        }

        return storeController.products.WithID(productId);
    }

    public void OnInitialized(IStoreController controller)
    {
        Debug.Log("OnInitialized: PASS");
        storeController = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
        GameManager.Instance.PurchaseSuccess(args.purchasedProduct.definition.id);

        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        GameManager.Instance.PurchaseFailed(product, failureReason);
    }
}
