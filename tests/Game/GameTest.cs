using Start;
using TorvaRa.Networking.UserData;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
	/// <summary>
	/// Each test starts on an empty engine with a fresh data folder and prefs, and builds the scene
	/// objects it needs the way the scene would hold them.
	/// </summary>
	public abstract class GameTest : Framework.FrameworkTest
	{
		protected GameTest()
		{
			MKUserData.DeleteAll(true);
			// As in a new process: no quest of an earlier test (the tutorial's unclaimed one) still hears the FTU triggers.
			typeof(FtuTriggerQuestFactory.FtuTriggerQuest).GetField("onQuestTriggerFired", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		}

		/// <summary>
		/// Adds T on a new object with its inspector fields set (by name) before its Awake runs.
		/// </summary>
		protected static T Add<T>(params (string field, object value)[] fields) where T : Component
		{
			var go = new GameObject(typeof(T).Name);
			go.SetActive(false);
			T component = go.AddComponent<T>();
			foreach (var (field, value) in fields)
				component.Set(field, value);
			go.SetActive(true);
			return component;
		}

		/// <summary>
		/// The debug menu on a canvas, which many managers add their entries to in Awake.
		/// </summary>
		protected static DebugMenu AddDebugMenu()
		{
			var canvas = new GameObject("Canvas").AddComponent<Canvas>();
			var text = new GameObject("Label").AddComponent<TMPro.TextMeshProUGUI>();
			var button = Add<KittyTextButton>(("buttonText", text));
			var buttons = new GameObject("Buttons").AddComponent<ScrollRect>();
			buttons.content = new GameObject("Content").AddComponent<RectTransform>();
			var toggles = new GameObject("Toggles").AddComponent<ScrollRect>();
			DebugMenu menu = Add<DebugMenu>(("buttonTemplate", button), ("buttonsScroll", buttons), ("togglesScroll", toggles));
			menu.transform.SetParent(canvas.transform);
			return menu;
		}

		/// <summary>
		/// TreatsManager with one TreatItem per id.
		/// </summary>
		protected static TreatsManager AddTreatsManager(params string[] treatIds)
		{
			var treats = new System.Collections.Generic.List<TreatItem>();
			foreach (string id in treatIds)
			{
				var treat = ScriptableObject.CreateInstance<TreatItem>();
				treat.Set("treatName", id);
				treats.Add(treat);
			}
			return Add<TreatsManager>(("treats", treats));
		}
	}
}
