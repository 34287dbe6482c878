/*
 * Drives the panel manager over panels parented under its object and checks several behaviours.
 * Shown panels stack so the last one is active, and hiding the top one returns to the panel below.
 * Shown and hidden events fire in order. A repeat Show skips OnShow, and the Escape key closes the
 * open panel before it offers to close the app. Animator states can end a hide or stop the
 * animator.
 */
using System.Collections.Generic;
using Start;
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
			// The panel is shown by itself, not through the manager, yet it still goes on top of
			// the stack.
			manager.GetPanel<InfoPanel>().Show();
			Assert.Same(info, manager.GetActivePanel());
			// The shop is still active beneath the info panel.
			Assert.True(manager.IsPanelActive<ShopPanel>());

			// Hiding the top panel deactivates its object and makes the panel below it the active
			// one again.
			info.Hide();
			Assert.Same(shop, manager.GetActivePanel());
			Assert.False(info.gameObject.activeSelf);

			manager.HidePanel(typeof(ShopPanel));
			Assert.Null(manager.GetActivePanel());
			// Events come in show order and then in reverse for hiding, each named after the
			// panel's object.
			Assert.Equal(new[] { "shown Shop", "shown Info", "hidden Info", "hidden Shop" }, events);
		}

		public class CountingPanel : Panel
		{
			public int shows;

			protected override void OnShow()
			{
				shows++;
				// As MapPanel.OnShow does through HUDPanel.ShowMapPanel: shows itself again.
				Show();
			}
		}

		[Fact]
		public void ASecondShowOfAShownPanelDoesNotRunOnShowAgain()
		{
			var panel = new GameObject("Counting").AddComponent<CountingPanel>();
			panel.Show();
			// The nested Show inside OnShow and this second call both leave the count at one; only
			// after a Hide does OnShow run again.
			panel.Show();
			Assert.Equal(1, panel.shows);
			panel.Hide();
			panel.Show();
			Assert.Equal(2, panel.shows);
		}

		[Fact]
		public void TheBackKeyClosesTheActivePanelThenAsksToCloseTheApp()
		{
			var root = new GameObject("Panels");
			var shop = new GameObject("Shop").AddComponent<ShopPanel>();
			var closeApp = new GameObject("CloseApp").AddComponent<CloseAppPanel>();
			shop.transform.SetParent(root.transform);
			closeApp.transform.SetParent(root.transform);
			// The close-app panel starts inactive, so only the shop is open at the first Escape.
			closeApp.gameObject.SetActive(false);
			// Set writes the manager's closeAppPanel field by name.
			root.AddComponent<PanelManager>().Set("closeAppPanel", closeApp);
			shop.Show();

			// First Escape with a panel open closes it and opens nothing else.
			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Step();
			Assert.False(shop.gameObject.activeSelf);
			Assert.False(closeApp.gameObject.activeSelf);

			// Second Escape with nothing open shows the close-app panel, whose CloseApp asks the
			// engine host to quit.
			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Step();
			Assert.Same(closeApp, PanelManager.Instance.GetActivePanel());
			closeApp.CloseApp();
			Assert.True(EngineHost.QuitRequested);
		}

		[Fact]
		public void APanelWithAHideStateHidesWhenThatStateEnds()
		{
			// Three states, two of which carry behaviours: PanelHideListener on Hide, and
			// PreviewHouseCompleteBehaviour on Frozen, which the Preview trigger reaches.
			var controller = new RuntimeAnimatorController();
			controller.State("Shown", 0f, null, "Show");
			controller.State("Hide", 0.5f, null, "Hide").With(ScriptableObject.CreateInstance<PanelHideListener>());
			controller.State("Frozen", 0.2f, "Shown", "Preview").With(ScriptableObject.CreateInstance<PreviewHouseCompleteBehaviour>());
			var animator = new GameObject("Shop").AddComponent<Animator>();
			animator.runtimeAnimatorController = controller;
			var shop = animator.gameObject.AddComponent<ShopPanel>();
			// With 0.1 s steps, RunUntil's 1 s bound gives the Hide state about ten steps to end.
			EngineHost.FixedStep = 0.1f;
			shop.Show();
			EngineHost.Step();
			shop.Hide();
			EngineHost.Step();
			Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Hide"));
			// While the Hide state plays, the object stays active; it goes inactive only when that
			// state ends.
			Assert.True(shop.gameObject.activeSelf);
			Assert.True(EngineHost.RunUntil(() => !shop.gameObject.activeSelf, 1f));

			// A state's behaviour runs as the state is left: this one stops the animator.
			shop.Show();
			EngineHost.Step();
			animator.SetTrigger("Preview");
			EngineHost.Step();
			Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Frozen"));
			Assert.True(EngineHost.RunUntil(() => !animator.enabled, 1f));
		}
	}
}
