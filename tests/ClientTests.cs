using System;
using System.IO;
using com.game.manager;
using UnityEngine;
using Xunit;

public class ClientTests
{
	static readonly string top = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

	static readonly string persistent = Path.Combine(Path.GetTempPath(), "persistent-" + Environment.ProcessId);

	static ClientTests()
	{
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
		File.WriteAllText(persistent + "/Version.assetbundle", "apk:1.0.0\nres:1.0.0");
	}

	[Fact]
	public void ParserVersionComparesServerWithLocal()
	{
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
}
