// Home's seasonal events: the events' splash art (blank placeholders), the event cat offer's badges, the candy store's main button and the end panel's candy conversion.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Start.Wiring;

namespace Start
{
	public static class HomeEvents
	{
		/// <summary>Called once the scene's data is loaded (the events and their themes, the offer panel's packages).</summary>
		public static void Build(SpecialEventManager events, Transform panels)
		{
			// Each package of the event cat offer shows on a badge of the panel's own.
			var offer = panels.GetComponentInChildren<EventCatPanel>(true);
			foreach (EventCatPanel.SpecialOfferPackageConfigurer package in offer.Get<List<EventCatPanel.SpecialOfferPackageConfigurer>>("specialOfferItems"))
				package.Set("badgePrefab", Obj<EventCatPanelPackageDisplayer>("Badge", offer.transform, false));
			foreach (SpecialEvent specialEvent in events.Get<List<SpecialEvent>>("specialEvents"))
			{
				string splash = SpecialEventManager.GetSpecialEventTheme(specialEvent)?.Splash.Get<string>("introSplashFromResources");
				if (!string.IsNullOrEmpty(splash))
					EngineHost.RegisterResource("SpecialEvents/SplashIntroImages/" + splash, Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
			}
		}

		/// <summary>
		/// Once the blanks are filled: the candy store's preview cell sets the panel's own main button (its text, whether it
		/// can be pressed); the end panel's conversion, hidden until the panel runs it, whose animation events count the
		/// candy, then pay its coins.
		/// </summary>
		public static void AfterBlanks(GameObject[] roots)
		{
			var candyStore = roots.SelectMany(r => r.GetComponentsInChildren<CandyStorePanel>(true)).Single();
			Object.Destroy(candyStore.PanelPreviewCell.Get<KittyTextButton>("mainButton").gameObject);
			candyStore.PanelPreviewCell.Set("mainButton", candyStore.MainButton);
			var conversion = new RuntimeAnimatorController();
			conversion.State("Convert", 2f).Event(0.5f, nameof(CandyConversion.UpdateCandyAmount)).Event(1.5f, nameof(CandyConversion.UpdateCoinAmount));
			foreach (CandyConversion candy in roots.SelectMany(r => r.GetComponentsInChildren<CandyConversion>(true)))
			{
				candy.gameObject.AddComponent<Animator>().runtimeAnimatorController = conversion;
				candy.gameObject.SetActive(false);
			}
		}
	}
}
