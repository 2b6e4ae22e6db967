// Host: the prefabs the scripts load with Resources.Load, as their prefab files would hold them: the
// components and named children each caller reads. No game logic.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class Prefabs
	{
		public static void Register()
		{
			// AvatarManager.CreateItems: AvatarButton (Image, Button) with a RingImage.
			EngineHost.RegisterPrefab("Prefabs/AvatarPrefab", () =>
			{
				var go = new GameObject("AvatarPrefab");
				var button = Kit.Child(go, "AvatarButton");
				Kit.Add<Image>(button);
				Kit.Add<Button>(button);
				Kit.Add<Image>(Kit.Child(button, "RingImage"));
				return go;
			});

			// CategoryManager.InitializeButtons: CategoryButton, Button, Image.
			EngineHost.RegisterPrefab("Prefabs/CategoryPrefab", () =>
			{
				var go = new GameObject("CategoryPrefab");
				go.AddComponent<Image>();
				go.AddComponent<Button>();
				go.AddComponent<CategoryButton>();
				return go;
			});

			// NewDropDown.Initialize(list): a Button with Value (Text) and Tick.
			EngineHost.RegisterPrefab("Prefabs/DropdownItem", () =>
			{
				var go = new GameObject("DropdownItem");
				go.AddComponent<Image>();
				go.AddComponent<Button>();
				Kit.Add<Text>(Kit.Child(go, "Value"));
				Kit.Add<Image>(Kit.Child(go, "Tick"));
				return go;
			});

			// PanelManager.ShowPurchasePanel: Product/Image, Product/Description, the purchase button and its Price.
			EngineHost.RegisterPrefab("Prefabs/ProductRow", () =>
			{
				var go = new GameObject("ProductRow");
				Kit.Add<Image>(Kit.Child(go, "Product/Image"));
				Kit.Add<Text>(Kit.Child(go, "Product/Description"));
				Kit.Add<Button>(Kit.Child(go, "Product/PurchaseButton"));
				Kit.Add<Text>(Kit.Child(go, "Product/PurchaseButton/Price"));
				return go;
			});

			// GlobalLeaderBoardManager and the session leaderboard: an ItemData row.
			EngineHost.RegisterPrefab("Prefabs/GlobalLBRow", () =>
			{
				var go = new GameObject("GlobalLBRow");
				Row(go);
				return go;
			});

			// RewardsManager.CreateItems: RewardsUIModel, RewardsImage, RedeemPanel/{RewardDescription, RedeemButton, Cost}.
			EngineHost.RegisterPrefab("Prefabs/Reward", () =>
			{
				var go = new GameObject("Reward");
				go.AddComponent<RewardsUIModel>();
				Kit.Add<Image>(Kit.Child(go, "RewardsImage"));
				Kit.Add<Text>(Kit.Child(go, "RedeemPanel/RewardDescription"));
				Kit.Add<Button>(Kit.Child(go, "RedeemPanel/RedeemButton"));
				Kit.Add<Text>(Kit.Child(go, "RedeemPanel/Cost"));
				return go;
			});

			// RippleEffect: a ring with an Image that RippleImage grows and fades.
			EngineHost.RegisterPrefab("Prefabs/Ring", () =>
			{
				var go = new GameObject("Ring");
				go.AddComponent<Image>();
				Kit.Add(go, "RippleImage");
				return go;
			});

			// VenueStarsManager.CreateItems: Static (Button), Count (Text), VenueImage (Image).
			EngineHost.RegisterPrefab("Prefabs/VenueStarsPanel", () =>
			{
				var go = new GameObject("VenueStarsPanel");
				Kit.Add<Button>(Kit.Child(go, "Static"));
				Kit.Add<Text>(Kit.Child(go, "Count"));
				Kit.Add<Image>(Kit.Child(go, "VenueImage"));
				return go;
			});
		}

		/// <summary>A leaderboard row: ItemData over its rank, name and score texts.</summary>
		public static ItemData Row(GameObject go)
		{
			var item = Kit.Add<ItemData>(go);
			item.RankText = Kit.Add<Text>(Kit.Child(go, "Rank"));
			item.NameText = Kit.Add<Text>(Kit.Child(go, "Name"));
			item.ScoreText = Kit.Add<Text>(Kit.Child(go, "Score"));
			return item;
		}
	}
}
