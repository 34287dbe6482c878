using Start;
using UnityEngine;

namespace Tests;

static class ComeBack
{
	/// <summary>
	/// The player comes back to the game: the house runs its start-up states again to GameState, the passive rewards the
	/// living room's cat earned since collected on the way.
	/// </summary>
	public static bool ToTheHouse(System.Func<bool> until)
	{
		EngineHost.Broadcast("OnApplicationFocus", true);
		return EngineHost.RunUntil(() =>
		{
			Launcher.AfterFrame(true);
			if (Object.FindObjectOfType<PassiveRewards>() != null)
				Launcher.Command("PassiveRewards.OnDismiss");
			return until();
		}, 10f);
	}
}
