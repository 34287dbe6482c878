// Scene 0, the splash: SplashScreenLoader and the objects its serialized fields point at.
using TMPro;
using UnityEngine;
using static Start.Wiring;

namespace Start
{
	public static class SplashScene
	{
		public static void Build()
		{
			Obj<GDPR>("GDPR");
			// Kept from here on: the splash's Connect button already signs in through it.
			Obj<FacebookManager>("FacebookManager");
			// Created in memory rather than loaded as an asset, so it holds only its field
			// defaults.
			var migrationKeys = ScriptableObject.CreateInstance<PrefKeyCollection>();
			var minoLioLoader = Obj<MinoLioLoader>("MinoLioLoader").Set("migrationKeys", migrationKeys);

			Transform canvas = Obj<Canvas>("Canvas").transform;
			var splash = canvas.gameObject.AddComponent<SplashScreenLoader>();
			splash.splashDuration = 2f;
			// Build index 1 is the home scene.
			splash.nextLevelToLoad = 1;

			var gdprPanel = Obj<GDPRPanel>("GDPRPanel", canvas, false);
			Button("Accept", gdprPanel.transform, gdprPanel.Accept);
			Button("Decline", gdprPanel.transform, gdprPanel.Decline);

			var progress = Obj<TextMeshProUGUI>("Loading", canvas);

			var startPanel = Obj<Animator>("StartPanel", canvas, false);
			var play = Button("Play", startPanel.transform, splash.PlayButtonPressed);
			var connect = Button("Connect", startPanel.transform, splash.ConnectToFacebookPressed);
			var support = Button("Support", canvas, splash.SupportButtonPressed);

			var infoPanel = Obj<InfoPanel>("InfoPanel", canvas, false);
			var userId = Obj<TextMeshProUGUI>("UserID", infoPanel.transform);
			infoPanel.Set("userIDObject", userId.gameObject).Set("userIDText", userId);

			// These names must match SplashScreenLoader's fields exactly as spelled, casing
			// included ("GDPRPanel" but "playButton").
			splash.Set("GDPRPanel", gdprPanel)
				.Set("GDPRAnimator", gdprPanel.gameObject.AddComponent<Animator>())
				.Set("StartPanel", startPanel.gameObject)
				.Set("StartPanelAnimator", startPanel)
				.Set("loadingProgress", progress)
				.Set("playButton", play)
				.Set("connectButton", connect)
				.Set("connectReward", Obj("ConnectReward", connect.transform).transform)
				.Set("minoLioLoader", minoLioLoader)
				.Set("infoPanel", infoPanel)
				.Set("supportButton", support)
				.Set("bugInfoPanel", Obj<BugInfoPanel>("BugInfoPanel", canvas, false));

			var transition = Obj<SceneTransitionCanvas>("SceneTransitionCanvas");
			transition.gameObject.AddComponent<Canvas>();
			transition.Set("animator", Obj<Animator>("Fade", transition.transform, false));
		}
	}
}
