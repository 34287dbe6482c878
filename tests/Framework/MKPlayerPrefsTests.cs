/*
 * Checks that MKPlayerPrefs values outlive a restart. Values are saved in the current load, then
 * read back through a collectible AssemblyLoadContext. That context loads fresh copies of the
 * engine and framework assemblies and points their EngineHost at the same DataPath.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using TorvaRa;
using UnityEngine;
using Xunit;

namespace Framework
{
	public class MKPlayerPrefsTests : FrameworkTest
	{
		[Fact]
		public void PrefsAreKeptAcrossARestartAndClearedByClearPrefs()
		{
			MKPlayerPrefs.SetString("Framework_Name", "Jude");
			MKPlayerPrefs.Save(true);
			Assert.Equal("Jude", AfterRestart("GetString", "Framework_Name", ""));

			MKPlayerPrefs.ClearPrefs();
			Assert.False((bool)AfterRestart("HasKey", "Framework_Name"));
			Assert.Equal("", AfterRestart("GetString", "Framework_Name", ""));
		}

		/// <summary>
		/// Calls MKPlayerPrefs in a fresh load of the framework and engine, so only the data folder is shared.
		/// </summary>
		private static object AfterRestart(string method, params object[] args)
		{
			var restarted = new Restart();
			try
			{
				// The fresh load has its own static EngineHost, so its DataPath is set by
				// reflection to this test's folder.
				Type host = restarted.LoadFromAssemblyName(new AssemblyName("UnityEngine")).GetType("UnityEngine.EngineHost");
				host.GetProperty("DataPath").SetValue(null, EngineHost.DataPath);
				Type prefs = restarted.LoadFromAssemblyName(new AssemblyName("TorvaRa")).GetType("TorvaRa.MKPlayerPrefs");
				// The method is chosen by name and argument count only, so overloads with equal
				// counts are not told apart.
				return prefs.GetMethods().First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(null, args);
			}
			finally
			{
				restarted.Unload();
			}
		}

		private class Restart : AssemblyLoadContext
		{
			private static readonly string[] fresh = { "UnityEngine", "Plugins", "TorvaRaNetworking", "TorvaRa" };

			public Restart() : base(true) { }

			protected override Assembly Load(AssemblyName name)
			{
				// Only names in fresh are loaded anew from the base directory; null leaves every
				// other assembly to the default context.
				return fresh.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
			}
		}
	}
}
