// Home's quests: the quest details' two find buttons (a button with its item's image) that its find conditions fill, and the
// list of the story overview's links.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using static Start.Wiring;

namespace Start
{
	public static class HomeQuests
	{
		/// <summary>Once the blanks are filled, on the details prefab the quest bar makes its popup from.</summary>
		public static void AfterBlanks(GameObject[] roots)
		{
			var overview = roots.SelectMany(r => r.GetComponentsInChildren<StoryOverviewPanel>(true)).Single();
			var list = overview.Get<UnityEngine.UI.ScrollRect>("scrollRect");
			list.content = (RectTransform)Obj("Content", list.transform).transform;

			var details = Prefab(typeof(QuestDetailsPopup)).GetComponent<QuestDetailsPopup>();
			Type find = typeof(QuestDetailsPopup).GetNestedType("FindButton", BindingFlags.NonPublic);
			var buttons = Array.CreateInstance(find, 2);
			for (int i = 0; i < buttons.Length; i++)
			{
				var button = Obj<KittyButton>("findButton" + i, details.transform);
				object item = Activator.CreateInstance(find).Set("button", button).Set("image", Obj<ManagedImage>("image", button.transform));
				buttons.SetValue(item, i);
			}
			details.Set("findButtons", buttons);
		}
	}
}
