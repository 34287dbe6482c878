using System.Collections.Generic;
using TorvaRa;
using UnityEngine;
using Xunit;

namespace Framework
{
	public class PanelManagerTests : FrameworkTest
	{
		public class ShopPanel : Panel { }
		public class InfoPanel : Panel { }

		[Fact]
		public void ShownPanelsStackAndRaiseShownAndHiddenEvents()
		{
			var root = new GameObject("Panels");
			var shop = new GameObject("Shop").AddComponent<ShopPanel>();
			var info = new GameObject("Info").AddComponent<InfoPanel>();
			shop.transform.SetParent(root.transform);
			info.transform.SetParent(root.transform);
			var manager = root.AddComponent<PanelManager>();
			var events = new List<string>();
			manager.onPanelShown += p => events.Add("shown " + p.name);
			manager.onPanelHidden += p => events.Add("hidden " + p.name);

			manager.ShowPanel(typeof(ShopPanel));
			manager.GetPanel<InfoPanel>().Show();
			Assert.Same(info, manager.GetActivePanel());
			Assert.True(manager.IsPanelActive<ShopPanel>());

			info.Hide();
			Assert.Same(shop, manager.GetActivePanel());
			Assert.False(info.gameObject.activeSelf);

			manager.HidePanel(typeof(ShopPanel));
			Assert.Null(manager.GetActivePanel());
			Assert.Equal(new[] { "shown Shop", "shown Info", "hidden Info", "hidden Shop" }, events);
		}
	}
}
