/*
 * Tests run the client's start-up against the in-process player and the local update server. The
 * static constructor makes process-wide settings once: the HttpClient proxy, the platform and the
 * folders. xUnit builds a new instance for each test, so the instance constructor resets the
 * persistent folder to a stored version of res 1.0.0, points the server at the sample folder,
 * restores Wi-Fi reachability and sends all console output into log. Run adds AppStart to a fresh
 * object and plays frames, and Dispose closes the update view and destroys that object.
 * MonoBehaviour keeps its behaviours and coroutines in static lists, so one test's objects stay in
 * them until they are destroyed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Assets.Plugins;
using com.game.manager;
using com.game.module;
using com.game.start;
using com.u3d.bases.display;
using UnityEngine;
using Xunit;

public class ClientTests : IDisposable
{
	static readonly string top = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

	/// <summary>
	/// The process id keeps separate test processes apart; the instance constructor empties the
	/// folder before each test.
	/// </summary>
	static readonly string persistent = Path.Combine(Path.GetTempPath(), "persistent-" + Environment.ProcessId);

	static readonly string sample = top + "/stubs/UpdateServer/sample/android/StreamingAssets/";

	/// <summary>
	/// The folder starts null and is set before any request, by the instance constructor or by
	/// ServerFolder.
	/// </summary>
	static readonly UpdateServer server = new UpdateServer(null);

	readonly StringWriter log = new StringWriter();

	GameObject start;

	static ClientTests()
	{
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + server.port);
		Application.platform = RuntimePlatform.Android;
		Application.dataPath = top + "/src/client/Assets";
		Application.persistentDataPath = persistent;
	}

	public ClientTests()
	{
		if (Directory.Exists(persistent))
		{
			Directory.Delete(persistent, true);
		}
		Directory.CreateDirectory(persistent);
		// Each test starts from a stored res 1.0.0; the first test shows the sample server's
		// version as 1.0.1, so a plain Run has files to download.
		File.WriteAllText(persistent + "/Version.assetbundle", "apk:1.0.0\nres:1.0.0");
		server.folder = top + "/stubs/UpdateServer/sample";
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		// Debug writes to Console, so the tests read game messages such as "game start 15" from
		// log.
		Console.SetOut(log);
		Console.SetError(log);
	}

	/// <summary>
	/// Also called in the middle of a test, so that a second Run works on a new start object and a
	/// closed view.
	/// </summary>
	public void Dispose()
	{
		UpdateView.Instance.closeView();
		if (start != null)
		{
			// Destroy only flags the object, and the next PlayFrame then skips its behaviours and
			// drops its coroutines, so an earlier run stops moving.
			UnityEngine.Object.Destroy(start);
		}
	}

	//adds AppStart to a new first object and plays the frames
	void Run(int frames = 100)
	{
		// Kept in a field so that Dispose can destroy it and a test can compare it with the object
		// that the game code ran on.
		start = new GameObject();
		start.AddComponent(typeof(AppStart));
		Play(frames);
	}

	/// <summary>
	/// The result of PlayFrame is ignored, so all frames run even after every coroutine has ended.
	/// At the default 30 frames a second, 1200 frames are 40 seconds of game time, which is what
	/// the watchdog tests wait.
	/// </summary>
	static void Play(int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			MonoBehaviour.PlayFrame();
		}
	}

	/// <summary>
	/// Paths are relative to the update view's object; a wrong path gives null from Find and then a
	/// NullReferenceException.
	/// </summary>
	static T Find<T>(string path)
	{
		return UpdateView.Instance.obj.transform.Find(path).GetComponent<T>();
	}

	static string Label(string path)
	{
		return Find<UILabel>(path).text;
	}

	//a new update server folder; with files, at resource version 1.0.1 with those files and their list
	static string ServerFolder(params (string name, byte[] bytes)[] files)
	{
		// A new empty folder on each call: with no files given, every request gets 404.
		string folder = Directory.CreateTempSubdirectory().FullName;
		server.folder = folder;
		if (files.Length > 0)
		{
			string list = string.Empty;
			foreach ((string name, byte[] bytes) in files)
			{
				Write(folder + "/android/StreamingAssets/" + name, bytes);
				// Three lines for each file: its name, its lowercase hex MD5 and its length; a
				// one-byte file ends with the line "1".
				list += name + "\n" + Convert.ToHexStringLower(MD5.HashData(bytes)) + "\n" + bytes.Length + "\n";
			}
			Write(folder + "/android/cdn", Encoding.UTF8.GetBytes("http://cdn.example/android"));
			Write(folder + "/android/StreamingAssets/Version.assetbundle", Encoding.UTF8.GetBytes("apk:1.0.0\nres:1.0.1"));
			Write(folder + "/android/StreamingAssets/AssetsList.assetbundle", Encoding.UTF8.GetBytes(list));
		}
		return folder;
	}

	static void Write(string path, byte[] bytes)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, bytes);
	}

	[Fact]
	public void NewerServerVersionDownloadsTheChangedFilesThenStartsTheGame()
	{
		// With this copy already in the persistent folder, the expected total below is the length
		// of Xml/zh.assetbundle alone.
		Directory.CreateDirectory(persistent + "/UI/Confirm");
		File.Copy(sample + "UI/Confirm/ConfirmView.assetbundle", persistent + "/UI/Confirm/ConfirmView.assetbundle");
		Run();
		Assert.Equal(new FileInfo(sample + "Xml/zh.assetbundle").Length, ClientUpdate.totalSize);
		foreach (string name in new[] { "Xml/zh.assetbundle", "AssetsList.assetbundle", "Version.assetbundle" })
		{
			Assert.Equal(File.ReadAllBytes(sample + name), File.ReadAllBytes(persistent + "/" + name));
		}
		Assert.False(File.Exists(persistent + "/UI/Loading/LoadingView.assetbundle"));
		Assert.Equal(LanguageManager.GetWord("UpdateView.DataSize") + ClientUpdate.totalSize + "B", Label("center/offset/Bottom/LoadingInfo/asset_size"));
		Assert.Equal("100%", Label("center/offset/Bottom/LoadingInfo/percent"));
		Assert.Equal(590f, Find<UIPanel>("center/offset/Bottom/loading/foreground").baseClipRegion.x);
		Assert.Equal(538f, Find<UISprite>("center/offset/Bottom/loading/gb").transform.localPosition.x);
		Assert.False(Find<UISprite>("center/offset/Bottom/loading/gb").gameObject.activeSelf);
		Assert.Equal(LanguageManager.GetWord("UpdateView.CurrentVersion") + "1.0.0", Label("center/offset/TopRight/current_version"));
		Assert.Equal(LanguageManager.GetWord("UpdateView.LastVersion") + "1.0.1", Label("center/offset/TopRight/last_version"));
		Assert.Contains("game start 15", log.ToString());
		Assert.Contains("脚本文件加载错误", log.ToString());
		Assert.DoesNotContain("game start 16", log.ToString());
		Dispose();
		// The persistent folder now holds the server's version and files, so the second run
		// expects nothing to download.
		Run();
		Assert.Equal(0, ClientUpdate.totalSize);
	}

	[Fact]
	public void NoServerVersionShowsServerFailStartsTheGameThenTheWatchdogOpensTheConfirmView()
	{
		ServerFolder();
		Run();
		Assert.Equal(LanguageManager.GetWord("UpdateView.ServerFail"), Label("center/offset/Bottom/LoadingInfo/asset_size"));
		Assert.Contains("game start 15", log.ToString());
		Play(1200);
		Assert.Equal("亲爱的玩家，您的网络不给力哦，请按‘确定’退出游戏重试！", ViewTree.go.transform.Find("ConfirmView(Clone)/tips").GetComponent<UILabel>().text);
	}

	[Fact]
	public void OlderStoredVersionEmptiesThePersistentFolder()
	{
		// A stored res 0.9.0 is older than the version in the app's own StreamingAssets.
		File.WriteAllText(persistent + "/Version.assetbundle", "apk:1.0.0\nres:0.9.0");
		File.WriteAllText(persistent + "/old.assetbundle", "old");
		ServerFolder();
		Run();
		Assert.False(File.Exists(persistent + "/old.assetbundle"));
		Assert.Equal(File.ReadAllBytes(Application.streamingAssetsPath + "/Version.assetbundle"), File.ReadAllBytes(persistent + "/Version.assetbundle"));
	}

	[Fact]
	public void MobileDataWaitsForTheButtonBeforeDownloading()
	{
		Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
		Run();
		Assert.EndsWith(LanguageManager.GetWord("UpdateView.WiFiTip"), UpdateView.Instance.sizeLabel.text);
		Assert.True(UpdateView.Instance.button.activeSelf);
		Assert.False(File.Exists(persistent + "/Xml/zh.assetbundle"));
		// The press is made by calling OnClick directly.
		UpdateView.Instance.button.GetComponent<Button>().OnClick();
		Play(100);
		Assert.True(File.Exists(persistent + "/Xml/zh.assetbundle"));
		Assert.False(UpdateView.Instance.button.activeSelf);
	}

	[Fact]
	public void ParserVersionComparesServerWithLocal()
	{
		// "1.0.10" beats "1.0.9", so the parts are compared as numbers and not as text; "1.2"
		// ranks below "1.2.0".
		Assert.Equal(1, ClientUpdate.ParserVersion("1.0.10", "1.0.9"));
		Assert.Equal(-1, ClientUpdate.ParserVersion("1.0.0", "1.1.0"));
		Assert.Equal(0, ClientUpdate.ParserVersion("1.2.3", "1.2.3"));
		Assert.Equal(-1, ClientUpdate.ParserVersion("1.2", "1.2.0"));
	}

	[Fact]
	public void GetMD5HashFromFileGivesLowerCaseHex()
	{
		File.WriteAllText(persistent + "/abc", "abc");
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", ClientUpdate.GetMD5HashFromFile(persistent + "/abc"));
	}

	[Fact]
	public void PersistentCopyWinsOverStreamingAssets()
	{
		// Version.assetbundle was written to the persistent folder by the constructor, and
		// AssetsList.assetbundle was not, so that one comes from StreamingAssets.
		Assert.Equal("file:///" + persistent + "/Version.assetbundle", ClientUpdate.GetLocalAssetBundlePath("Version.assetbundle"));
		Assert.Equal(Application.streamingAssetsPath + "/AssetsList.assetbundle", ClientUpdate.GetLocalAssetBundlePath("AssetsList.assetbundle"));
	}

	[Fact]
	public void LanguageManagerGivesWordOrKey()
	{
		LanguageManager.SetUp("<language><word key=\"UpdateView.NetFail\">网络不可用</word></language>");
		Assert.Equal("网络不可用", LanguageManager.GetWord("UpdateView.NetFail"));
		Assert.Equal("UpdateView.Missing", LanguageManager.GetWord("UpdateView.Missing"));
	}

	[Fact]
	public void DownloadedMainCodeIsLoadedAndAddedToTheStartObject()
	{
		// The test-built GameMain assembly is found by swapping /tests/bin/ for
		// /tests/GameMain/bin/ in the test binaries' path and is served as the downloaded code.
		ServerFolder(("Code/Assembly-CSharp.assetbundle", File.ReadAllBytes(AppContext.BaseDirectory.Replace("/tests/bin/", "/tests/GameMain/bin/") + "Assembly-CSharp.dll")));
		Run();
		Type main = AppStart.MainAssembly.GetType("com.game.Main");
		// Main.Start records the object it runs on, so the downloaded code must have been added to
		// the start object and played.
		Assert.Same(start, main.GetField("startedOn").GetValue(null));
		DynamicComponentHelper helper = (DynamicComponentHelper)new GameObject().AddComponent(typeof(DynamicComponentHelper));
		Component added = helper.AddComponent("com.game.Main");
		Assert.Same(main, added.GetType());
		Assert.Same(helper.gameObject, added.gameObject);
	}

	[Fact]
	public void MissingServerFileShowsDownFailThenTheConfirmViewWhoseOkQuits()
	{
		// The list still names the file, but the server answers 404 for it.
		File.Delete(ServerFolder(("Xml/lost.assetbundle", new byte[] { 1 })) + "/android/StreamingAssets/Xml/lost.assetbundle");
		Run();
		Assert.Equal(LanguageManager.GetWord("UpdateView.DownFail"), UpdateView.Instance.sizeLabel.text);
		Play(1200);
		Transform confirm = ViewTree.go.transform.Find("ConfirmView(Clone)");
		Assert.Equal("文件访问失败,请按‘确定’退出游戏！", confirm.Find("tips").GetComponent<UILabel>().text);
		Assert.False(Application.hasQuit);
		confirm.Find("btn_ok").GetComponent<Button>().OnClick();
		// Application.Quit here only sets hasQuit, so the test can see the press without the
		// process ending.
		Assert.True(Application.hasQuit);
	}

	[Fact]
	public void SizesShowAsBytesKilobytesAndMegabytes()
	{
		ServerFolder();
		Run();
		string dataSize = LanguageManager.GetWord("UpdateView.DataSize");
		// 1024 * 1023 is 1047552, which shows as 1023KB; 1024 * 1024 * 5 / 2 is 2621440, which
		// shows as 2.5MB; 1023 stays in bytes.
		foreach ((int bytes, string shown) in new[] { (1023, "1023B"), (1024 * 1023, "1023KB"), (1024 * 1024 * 5 / 2, "2.5MB") })
		{
			UpdateView.Instance.setSize(bytes);
			Assert.Equal(dataSize + shown, Label("center/offset/Bottom/LoadingInfo/asset_size"));
		}
	}
}
