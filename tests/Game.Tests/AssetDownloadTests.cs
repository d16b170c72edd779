using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class AssetDownloadTests : GameTest
	{
		/// <summary>The file server: serves a folder over HTTP on this machine and notes what was asked for.</summary>
		sealed class FileServer : IDisposable
		{
			/// <summary>
			/// Listens on the loopback prefix chosen in the constructor; closing it in Dispose is
			/// what ends the serve loop.
			/// </summary>
			readonly HttpListener m_Listener = new HttpListener();
			readonly string m_Root;
			public readonly string Url;
			/// <summary>
			/// Holds unescaped request paths without the leading slash, in arrival order; the serve
			/// loop adds to it from a pool thread under a lock.
			/// </summary>
			public readonly List<string> Requests = new List<string>();

			public FileServer(string root)
			{
				m_Root = root;
				// Uses a free port from GameTest, and ends the prefix with a slash, which
				// HttpListener prefixes require.
				Url = "http://127.0.0.1:" + GameTest.FreePort() + "/";
				m_Listener.Prefixes.Add(Url);
				m_Listener.Start();
				// Serve runs on the thread pool and is not awaited, so the constructor returns
				// while requests keep being taken until the listener closes.
				Task.Run(Serve);
			}

			async Task Serve()
			{
				while (m_Listener.IsListening)
				{
					HttpListenerContext context;
					// GetContextAsync throws once the listener is closed, and returning here ends
					// the loop quietly.
					try { context = await m_Listener.GetContextAsync(); }
					catch (Exception) { return; }
					// A request for /AssetBundles/android/x.assetbundle is recorded as
					// AssetBundles/android/x.assetbundle and looked up under the root folder.
					string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
					lock (Requests) Requests.Add(path);
					string file = Path.Combine(m_Root, path);
					if (File.Exists(file))
					{
						byte[] bytes = File.ReadAllBytes(file);
						context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					}
					else context.Response.StatusCode = 404;
					// Closing the response sends it, with either the file bytes or an empty 404.
					context.Response.Close();
				}
			}

			public void Dispose() { m_Listener.Close(); }
		}

		/// <summary>
		/// Each name matches a CSV under StreamingAssets/csvData, which the first test serves
		/// unchanged as a .assetbundle file.
		/// </summary>
		static readonly string[] s_Tables =
		{
			"DataStructList", "AvatarItemManager", "AvatarSuitManager", "LevelInfoManager", "EXPInfoManager",
			"LevelUnlockInfoManager", "LoadingTipsManager", "FarmUnlockInfoManager", "PlantUnlockInfoManager",
			"ScoreSectionInfoManager", "ShopItemTableManager", "ServerPostManager", "RandomLevelInfoManager",
		};

		[Fact]
		public void PreDownloadFetchesTheListedBundlesAndInitReadsItsTablesFromThem()
		{
			// The file server holds the server list, the version list and one bundle per table.
			string platform = Path.Combine(DataPath, "www", "AssetBundles", "android");
			Directory.CreateDirectory(Path.Combine(platform, "ResourcesAB", "csvData"));
			string versions = "";
			foreach (string table in s_Tables)
			{
				File.Copy(Path.Combine(Application.streamingAssetsPath, "csvData", table + ".csv"),
					Path.Combine(platform, "ResourcesAB", "csvData", table + ".assetbundle"));
				// Each version entry gives the table's path without an extension, at version 2.
				versions += "<DownloadFileInfo><filename>ResourcesAB/csvData/" + table + "</filename><version>2</version></DownloadFileInfo>";
			}
			// This category entry has no file behind it: the assertions expect it in the version
			// table but never requested.
			versions += "<DownloadFileInfo><filename>ResourcesAB/assetsbundleCategory</filename><version>2</version></DownloadFileInfo>";
			using FileServer server = new FileServer(Path.Combine(DataPath, "www"));
			// The lists are written after the server starts because the server list must carry its
			// URL with the chosen port.
			File.WriteAllText(Path.Combine(platform, "FileVersionList.xml"), "<ArrayOfDownloadFileInfo>" + versions + "</ArrayOfDownloadFileInfo>");
			File.WriteAllText(Path.Combine(platform, "ServerInfoList.xml"), "<ArrayOfServerInfo><ServerInfo><serverID>FileServer</serverID>"
				+ "<serverName>File Server</serverName><serverURL>" + server.Url + "</serverURL></ServerInfo></ArrayOfServerInfo>");

			// A build that reads its server list and its tables from the file server.
			UtilityConfig.instance.GAME_SETTING_PATH = server.Url;
			ResourceCenter.instance.LoadingMode = ResourceCenter.eLOADINGMODE.ASSET_BUNDLE;
			// With m_GetLocalServerInfo cleared, the FILE_SERVER_PATH assertion below shows the
			// served server list was the one read.
			Boot.CreateBootScene().GetComponent<StageEntry>().m_GetLocalServerInfo = false;

			Assert.True(EngineLoop.RunUntil(() => LoadedTables.Loaded() && LevelInfoManager.instance != null, 60));

			Assert.Equal(server.Url, UtilityConfig.instance.FILE_SERVER_PATH);
			// Thirteen tables plus the category entry gives 14 version entries.
			Assert.Equal(s_Tables.Length + 1, ResourceCenter.instance.FileVersionTable.Count);
			foreach (string table in s_Tables)
				Assert.Single(server.Requests, "AssetBundles/android/ResourcesAB/csvData/" + table + ".assetbundle");
			Assert.DoesNotContain("AssetBundles/android/ResourcesAB/assetsbundleCategory.assetbundle", server.Requests);
			Assert.True(InitStage.IsAllFinished());
			// The Stage02-01 value of 4 comes from the LevelInfoManager bundle, which holds the
			// shipped CSV bytes.
			Assert.Equal(4, LevelInfoManager.instance.GetPlayEnergy("Stage02-01"));
		}

		[Fact]
		public void ResourceManagerKeepsEachDownloadedBundleAndReportsAMissingOne()
		{
			string folder = Path.Combine(DataPath, "bundles");
			Directory.CreateDirectory(Path.Combine(folder, "Audio"));
			File.WriteAllText(Path.Combine(folder, "Audio", "Theme.assetbundle"), "theme");
			ResourceManager manager = Make<ResourceManager>("ResourceManager", m => m.m_sAssetBundlePath = "file://" + folder);
			EngineLoop.Frame();

			UnityEngine.Object downloaded = null;
			List<string> failed = new List<string>();
			// The path is given without an extension, yet the file on disk, Theme.assetbundle, is
			// the one that loads.
			manager.DownloadAssetBundle(new ABInfo("Audio/Theme", 1), null, (info, asset) => downloaded = asset, (info, error) => failed.Add(info.pathName));
			// If this bundle's success callback ran, it would add a marked entry, so the failed
			// list must hold only its path.
			manager.DownloadAssetBundle(new ABInfo("Audio/Missing", 1), null, (info, asset) => failed.Add("completed " + info.pathName), (info, error) => failed.Add(info.pathName));
			EngineLoop.Run(3);

			// A bundle file holding plain text comes back as a TextAsset with that text.
			Assert.Equal("theme", ((TextAsset)downloaded).text);
			// Same instance: the manager keeps what it downloaded, and Get returns it by path.
			Assert.Same(downloaded, manager.Get("Audio/Theme"));
			Assert.Equal(new[] { "Audio/Missing" }, failed);
			Assert.Null(manager.Get("Audio/Missing"));
		}
	}
}
