// Home's daily rewards, lucky spin and shop of real-money products: what their panels index, the wheel's turn, and a
// button per product of the PurchaseManager on the shop's coin, gem and specials pages.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Start.Wiring;

namespace Start
{
	public static class HomeRewards
	{
		/// <summary>Before the blanks are filled, with the PurchaseManager's products loaded.</summary>
		public static void Build(Transform panels)
		{
			// Six cells and the day-seven prize; each cell dims its own image for the days gone.
			var daily = panels.GetComponentInChildren<DailyRewardsPanel>(true);
			GameObject cell = Prefab(typeof(DailyRewardsCell));
			if (cell.GetComponent<Image>() == null)
				cell.AddComponent<Image>();
			daily.Set("dailyRewardsCell", cell.GetComponent<DailyRewardsCell>()).Set("highlightPositions", Places("highlightPosition", daily.transform, 6));

			// A segment position per segment of the wheel; the wheel turns along one eased curve.
			var spin = panels.GetComponentInChildren<LuckySpinPanel>(true);
			var wheel = Obj<Image>("wheel", spin.transform);
			wheel.gameObject.AddComponent<LuckySpin>().Set("animationCurves", new List<AnimationCurve> { new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)) });
			spin.Set("wheel", wheel).Set("segmentPositions", Places("segmentPosition", wheel.transform, 8));

			var shop = panels.GetComponentInChildren<ShopCurrencyPanel>(true);
			var products = Object.FindObjectOfType<PurchaseManager>();
			GameObject coins = Obj("coinPanel", shop.transform), gems = Obj("gemPanel", shop.transform);
			Transform specials = Obj("specialsPanel", shop.transform).transform;
			foreach (var item in new[] { products.pileOfCoinsItem, products.stackOfCoinsItem, products.bagOfCoinsItem, products.basketOfCoinsItem,
				products.boxOfCoinsItem, products.trunkOfCoinsItem })
				Product(item, coins.transform, ShopCurrencyPanel.ShopCurrencyType.Coins);
			foreach (var item in new[] { products.pileOfGemsItem, products.stackOfGemsItem, products.bagOfGemsItem, products.basketOfGemsItem,
				products.boxOfGemsItem, products.trunkOfGemsItem })
				Product(item, gems.transform, ShopCurrencyPanel.ShopCurrencyType.Gems);
			shop.Set("coinPanel", coins).Set("gemPanel", gems).Set("specialsPanel", specials)
				.Set("xpDoublerButton", Product(products.xpDoubler, specials, ShopCurrencyPanel.ShopCurrencyType.Specials))
				.Set("purrfectBundleButton", Product(products.purrfectBundle, specials, ShopCurrencyPanel.ShopCurrencyType.Specials))
				.Set("megaValueBundleButton", Product(products.megaValueBundle, specials, ShopCurrencyPanel.ShopCurrencyType.Specials));
		}

		/// <summary>A shop button named after its product; a tap buys it.</summary>
		private static ShopCurrencyButton Product(TorvaRa.IAPItem item, Transform page, ShopCurrencyPanel.ShopCurrencyType type)
		{
			var button = Obj<ShopCurrencyButton>(item.name + "Button", page).Set("item", item).Set("currencyType", type);
			button.OnClickHandler.AddListener(button.OnPurchaseItem);
			return button;
		}

		private static Transform[] Places(string name, Transform parent, int count) =>
			Enumerable.Range(0, count).Select(i => Obj(name + i, parent).transform).ToArray();
	}
}
