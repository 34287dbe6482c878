using System.IO;
using UnityEngine;

namespace Framework
{
	/// <summary>
	/// Each test starts on an empty engine with a fresh data folder.
	/// </summary>
	public abstract class FrameworkTest
	{
		protected FrameworkTest()
		{
			EngineHost.Reset();
			EngineHost.DataPath = Path.Combine(Path.GetTempPath(), "torvara-tests", Path.GetRandomFileName());
			TorvaRa.MKAdManager.SetAdAvailableForTest(false);
		}
	}
}
