/*
 * Runs the client's startup resource update as one coroutine, ClientStart, which a MonoBehaviour
 * drives. It loads the font, common atlas, language text and update screens from local bundles. It
 * then works out which asset version is on disk by comparing the persisted version file with the
 * one packaged in StreamingAssets, and fetches the server's version file. When the server's APK
 * version matches and its asset version is newer, it checks the server file list against local
 * MD5s and list entries, downloads the differences into persistent storage, and only then writes
 * the new list and version file. All state lives in static fields, so two overlapping runs would
 * share the same lists; clientStartInit resets them at the start of each run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using com.game;
using com.game.manager;
using com.game.module;
using com.game.start;
using com.u3d.bases.display;
using UnityEngine;

public class ClientUpdate
{
	public static readonly string persistentDataPath;
		
	/// <summary>
	/// Folder prefix that GetVersionName puts in front of every server-side file path.
	/// </summary>
	private static readonly string root;

	/// <summary>
	/// Base address cached from the CDN lookup in ClientStart; serverURL fills in a default when it
	/// is empty.
	/// </summary>
	private static string strCDNUrl;
	
	private static string strIntranetUrl;
	
	/// <summary>
	/// Asset version read from the server's version file and exposed through LatestStreamVersion.
	/// </summary>
	private static string strVersionFromServer;
	
	private static string strAPKVersionFromServer;
	
	public static readonly string assetListFileName;
	
	public static readonly string versionFileName;

	public static readonly string fontAssetFileName;
	
	public static readonly string commonAssetFileName;
	
	public static readonly string language;

	public static readonly string fileExtension;

	/// <summary>
	/// Maps file name to description for the local asset list; checkDownloadFileList reads it to
	/// decide what to fetch.
	/// </summary>
	private static Dictionary<string, AssetFileDes> currentAssetFiles;

	/// <summary>
	/// Server files queued for download in the current run, filled by checkDownloadFileList.
	/// </summary>
	public static List<AssetFileDes> downLoadList;

	public static bool updateInit;

	/// <summary>
	/// Set when ClientStart reaches its finish path or fails to fetch the server version; every
	/// other early stop leaves it false.
	/// </summary>
	public static bool updateFinish;
	
	private static DirectoryInfo storeDir;

	/// <summary>
	/// Network gate: 1 waits for any connection, 2 waits for the user to accept a carrier-data
	/// download, 3 lets downloads run, and 0 makes the button open OpenURL.
	/// </summary>
	private static int NetWorkState;

	/// <summary>
	/// Asset version currently on disk, taken from the persisted version file or, after
	/// checkOldRes, from the packaged one.
	/// </summary>
	private static string localAssetVersion;

	private static string localApkVersion;

	/// <summary>
	/// Versions read from the version file packaged in StreamingAssets.
	/// </summary>
	private static string streamingApkVersion;

	private static string streamingAssetVersion;
	
	//-1:本地版本大于服务器 0:本地版本等于服务器 1:本地版本小于服务器
	public static int ParserVersion(string serverVer, string localVer)
	{
		// Compares the dotted versions one integer component at a time. The first server component
		// that is larger returns 1 and the first that is smaller returns -1; equal components
		// continue to the next. For example, server "1.2.10" against local "1.2.9" returns 1,
		// while "1.3" against "1.2.9" returns -1 because the component counts differ. When the
		// counts match, an empty or non-numeric component makes int.Parse throw.
		string[] arrSerVer = serverVer.Split('.');
		string[] arrlocVer = localVer.Split('.');
		if (arrSerVer.Length != arrlocVer.Length)
		{
			Debug.Log("ClientUpdate::ParserVersion, arrSerVer.Length != arrlocVer.Length, serverVer = " + serverVer + ", localVer = " + localVer);
			return -1;
		}
		int i = 0;
		for (; i < arrSerVer.Length; i++)
		{
			if (int.Parse(arrSerVer[i]) > int.Parse(arrlocVer[i]))
			{
				return 1;
			}
			if (int.Parse(arrSerVer[i]) >= int.Parse(arrlocVer[i]))
			{
				continue;
			}
			return -1;
		}
		if (arrSerVer.Length == i)
		{
			return 0;
		}
		return -1;
	}

	/// <summary>
	/// Sum of the length values of every file queued by checkDownloadFileList in this run;
	/// clientStartInit resets it, and the update view shows it.
	/// </summary>
	public static int totalSize
	{
		get;
		private set;
	}

	public static int downedSize
	{
		get;
		private set;
	}

	static ClientUpdate()
	{
		persistentDataPath = "file:///" + Application.persistentDataPath + "/";
		root = "StreamingAssets";

		strCDNUrl = string.Empty;
		strIntranetUrl = string.Empty;
		
		strVersionFromServer = string.Empty;
		
		strAPKVersionFromServer = string.Empty;

		assetListFileName = "AssetsList.assetbundle";

		versionFileName = "Version.assetbundle";

		fontAssetFileName = "UI/Font/SimHei.assetbundle";

		commonAssetFileName = "UI/Common/common.assetbundle";

		language = "Xml/zh.assetbundle";

		fileExtension = ".assetbundle";

		currentAssetFiles = new Dictionary<string, AssetFileDes>();

		downLoadList = new List<AssetFileDes>();

		updateInit = false;

		updateFinish = false;

		NetWorkState = 1;

		localAssetVersion = string.Empty;

		localApkVersion = string.Empty;

		streamingApkVersion = string.Empty;

		streamingAssetVersion = string.Empty;
	}
	
	public static string dataPathURL
	{
		get
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				return Application.streamingAssetsPath+ "/";
			}
			return "file:///" + Application.streamingAssetsPath + "/";
		}
	}
	
	public static string LatestStreamVersion
	{
		get
		{
			return strVersionFromServer;
		}
	}
	
	public static string LatestAPKVersion
	{
		get
		{
			return strAPKVersionFromServer;
		}
	}

	/// <summary>
	/// Base URL for server downloads. It is fixed per platform on iPhone, on the Windows player and
	/// in the editor. Elsewhere it is the CDN or intranet address fetched by ClientStart, chosen by
	/// AppStart.ServerType; a built-in default is written into the cache if the fetch left it
	/// empty. A '/' is appended to the fetched value.
	/// </summary>
	public static string serverURL
	{
		get
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return "http://cdn.example/mobile/Iphone/";
			}
			if (Application.platform == RuntimePlatform.WindowsPlayer)
			{
				return "http://172.16.10.139/download/mobile/Windows/";
			}
			if (Application.platform == RuntimePlatform.WindowsEditor)
			{
				return "http://172.16.10.139/download/mobile/Windows/";
			}
			if (AppStart.ServerType == 1)
			{
				if (strCDNUrl == string.Empty)
				{
					Debug.Log("Error: strCDNUrl == null, now set value: http://203.0.113.10:12009/android/");
					strCDNUrl = "http://203.0.113.10:12009/android/";
				}
				return strCDNUrl + "/";
			}
			else
			{
				if (strIntranetUrl == string.Empty)
				{
					Debug.Log("Error: strIntranetUrl == null, now set value: http://203.0.113.10:12009/android/");
					strIntranetUrl = "http://203.0.113.10:12009/android/";
				}
				return strIntranetUrl + "/";
			}		
		}
	}
	
	public static IEnumerator ClientStart(GameObject gameObject, UpdateFinish call, bool init = false, int serverType = 1)
	{
		// Seeds the LogFrame marks so that step 1 reports the time spent in clientStartInit.
		lastFrame = Time.frameCount;
		lastTime = Time.realtimeSinceStartup;
		clientStartInit(gameObject, init);
		LogFrame("game start 1:init END");
		string fontPath = GetLocalAssetBundlePath(ClientUpdate.fontAssetFileName);
		WWW fontAsset = new WWW(fontPath);
		// The font and common bundles stay loaded until step 10, after the update screens are set
		// up. A failed load here stops the coroutine without invoking call.
		yield return fontAsset;
		if (fontAsset.error != null)
		{
			Debug.LogError("获取本地字体文件失败");
			fontAsset.Dispose();
			yield break;
		}
		AssetBundle font = fontAsset.assetBundle;
		LogFrame("game start 2:load font END");
		string commonPath = GetLocalAssetBundlePath(ClientUpdate.commonAssetFileName);
		WWW commonAsset = new WWW(commonPath);
		yield return commonAsset;
		if (commonAsset.error != null)
		{
			Debug.LogError("获取本地common图集失败");
			commonAsset.Dispose();
			yield break;
		}
		AssetBundle common = commonAsset.assetBundle;
		LogFrame("game start 3:load common END");
		string languagePath = GetLocalAssetBundlePath(ClientUpdate.language);
		WWW languageAsset = new WWW(languagePath);
		yield return languageAsset;
		if (languageAsset.error != null)
		{
			Debug.LogError("获取语言文件失败:" + languagePath);
			languageAsset.Dispose();
			yield break;
		}
		// Once LanguageManager.SetUp has the text, the language bundle is unloaded with true,
		// which destroys its loaded objects as well.
		TextAsset words = languageAsset.assetBundle.mainAsset as TextAsset;
		LanguageManager.SetUp(words.text);
		words = null;
		languageAsset.assetBundle.Unload(true);
		languageAsset.Dispose();
		LogFrame("game start 4:load language END");
		UpdateView view = UpdateView.Instance;
		WWW updateView = new WWW(GetLocalAssetBundlePath(view.url));
		yield return updateView;
		LogFrame("game start 5:load updateView END");
		//更新确认界面
		WWW confirmView = new WWW(GetLocalAssetBundlePath(view.ConfirmViewUrl));
		yield return confirmView;
		LogFrame("game start 6:load confirmView END");
		// Both screens are fetched before the update view's error is checked, so a failure here is
		// noticed only after both waits.
		if (updateView.error != null)
		{
			Debug.LogError("获取本地加载文件View失败");
			updateView.Dispose();
			yield break;
		}
		view.openView(updateView.assetBundle.mainAsset as GameObject);
		view.obj.transform.parent = ViewTree.go.transform;
		view.obj.transform.localPosition = new Vector3(0f, 0f, 0f);
		view.obj.transform.localRotation = Quaternion.identity;
		view.obj.transform.localScale = Vector3.one;
		// Unload(false) releases the bundle data but leaves objects already loaded from it alive.
		updateView.assetBundle.Unload(false);
		view.setCurrentVersion(localAssetVersion);
		if (confirmView.error == null)
		{
			view.InitConfirmView(confirmView.assetBundle.mainAsset as GameObject, ViewTree.go.transform);
			confirmView.assetBundle.Unload(false);
		}
		LogFrame("game start 7:updateView init END");
		// The persisted version is read only when persistent storage holds something and its
		// version file exists. Otherwise the local versions stay empty, and checkOldRes treats
		// empty as older than the package.
		if (storeDir.Exists)
		{
			if (storeDir.GetDirectories().Count() > 0 || storeDir.GetFiles().Count() > 0)
			{
				FileInfo versionfile = new FileInfo(Application.persistentDataPath + "/" + ClientUpdate.versionFileName);
				if (versionfile.Exists)
				{
					string localVersionPath = GetLocalAssetBundlePath(ClientUpdate.versionFileName);
					WWW versionAsset = new WWW(localVersionPath);
					yield return versionAsset;
					updateLocalVersion(versionAsset);
				}
			}
		}
		LogFrame("game start 8:update local version END");
		// The packaged version is read from StreamingAssets directly rather than through
		// GetLocalAssetBundlePath, because a persisted copy would be chosen first. A failure here
		// leaves the streaming versions empty and skips the cleanup.
		string streamingVersionPath = dataPathURL + ClientUpdate.versionFileName;
		WWW apkVersionAsset = new WWW(streamingVersionPath);
		yield return apkVersionAsset;
		if (apkVersionAsset.error != null)
		{
			Debug.LogError("获取APK版本文件失败");
			apkVersionAsset.Dispose();
		}
		else
		{
			TextAsset txt = apkVersionAsset.assetBundle.mainAsset as TextAsset;
			checkOldRes(txt, apkVersionAsset);
		}
		LogFrame("game start 9:check old res END");
		// Shown again because checkOldRes may have replaced localAssetVersion with the packaged
		// value.
		view.setCurrentVersion(localAssetVersion);
		commonAsset.assetBundle.Unload(false);
		fontAsset.assetBundle.Unload(false);
		commonAsset.Dispose();
		fontAsset.Dispose();
		LogFrame("game start 10:dispose res END");
		//更新CDN 地址
		if (Application.platform != RuntimePlatform.WindowsEditor)
		{
			if (serverType == 1)
			{
				string strCDN = @"http://api.example/android/cdn";
				WWW request = new WWW(strCDN);
				yield return request;
				if (request.error == null)
				{
					strCDNUrl = request.text;
					request.Dispose();
				}
				else
				{
					Debug.LogError("获取不到CDN：" + strCDN);
				} 
			}
			else
			{
				string strIntranet = @"http://203.0.113.10:12009/phone_list/cdn.php";
				WWW request = new WWW(strIntranet);
				yield return request;
				if (request.error == null)
				{
					strIntranetUrl = request.text;
					request.Dispose();
				}
				else
				{
					Debug.LogError("获取不到CDN：" + strIntranet);
				}
			}
			LogFrame("game start 11:request cdn END");		
		}
		// Hooked up before the network checks so the button can move NetWorkState from 2 to 3 once
		// the user accepts a carrier-data download.
		view.button.GetComponent<Button>().onClick += OnButtonClick;
		// Yielding an int resumes on the next frame, so reachability is polled every frame until a
		// connection appears.
		while (NetWorkState == 1)
		{
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				view.SetInfo(LanguageManager.GetWord("UpdateView.NetFail"));
				view.SetDownLoading(null, 0, "网络不可用,");
				yield return 5;
			}
			else
			{
				NetWorkState = 2;
			}
		}
		// Any connection other than carrier data goes straight to 3, which lets downloads start.
		// Carrier data sets 2, which holds downloads until OnButtonClick.
		if (Application.internetReachability != NetworkReachability.ReachableViaCarrierDataNetwork)
		{
			NetWorkState = 3;
		}
		else
		{
			NetWorkState = 2;
			view.SetInfo(LanguageManager.GetWord("UpdateView.NetTip"));
		}
		string serverVersionPath = serverURL + GetVersionName(ClientUpdate.versionFileName, null);
		Debug.Log("serverVersionPath = " + serverVersionPath);
		WWW serverVersionAsset = new WWW(serverVersionPath);
		string serverApkVersion = string.Empty;
		string serverAssetVersion = string.Empty;
		view.setLastVersion(LanguageManager.GetWord("UpdateView.Updateing"));
		yield return serverVersionAsset;
		// If the server version cannot be fetched, the game starts with what is already local:
		// updateFinish is set and call runs.
		if (serverVersionAsset.error != null)
		{
			Debug.LogError("服务器访问失败");
			serverVersionAsset.Dispose();
			view.setLastVersion(string.Empty);
			view.SetInfo(LanguageManager.GetWord("UpdateView.ServerFail"));
			updateFinish = true;
			if (call != null)
			{
				call();
			}
			yield break;
		}
		TextAsset serverVersionTxt = serverVersionAsset.assetBundle.mainAsset as TextAsset;
		// getVersionString always returns two entries: the APK version, then the asset version.
		string[] vers = getVersionString(serverVersionTxt.text);
		if (vers.Length == 2)
		{
			serverApkVersion = vers[0];
			serverAssetVersion = vers[1];
		}
		view.setLastVersion(serverAssetVersion);
		strVersionFromServer = serverAssetVersion;
		bool apkVersionOk = true;
		strAPKVersionFromServer = serverApkVersion;
		// The APK version must match the packaged one exactly as a string. Any difference leaves
		// apkVersionOk false, which skips every asset download and goes straight to finishing.
		if (serverApkVersion.CompareTo(streamingApkVersion) != 0)
		{
			apkVersionOk = false;
		}
		LogFrame("game start 12:server version END");
		//服务端资源和本地资源版本比较
		int versionCompare = ClientUpdate.ParserVersion(serverAssetVersion, localAssetVersion);
		Debug.Log("serverApkVersion = " + serverApkVersion + ", streamingApkVersion = " + streamingApkVersion + ", serverAssetVersion = " + serverAssetVersion + ",localAssetVersion = " + localAssetVersion);
		// Assets update only when the APK matches and the server asset version is newer. The
		// Windows player also enters this branch when the versions are equal, so
		// checkDownloadFileList can re-queue its BinData files.
		if (apkVersionOk && (versionCompare > 0 || (Application.platform == RuntimePlatform.WindowsPlayer && versionCompare == 0)))
		{
			// For example, asset version "1.0.5" gives "v_1_0_5".
			string versionFile = "v_" + serverAssetVersion.Replace(".", "_");
			// The local list comes from persistent storage if an earlier update saved one,
			// otherwise from the package. A repeated file name in it would make Dictionary.Add
			// throw.
			string localAssetList = GetLocalAssetBundlePath(ClientUpdate.assetListFileName);
			WWW localAsset = new WWW(localAssetList);
			yield return localAsset;
			if (localAsset.error != null)
			{
				Debug.LogError("本地文件列表访问失败");
				localAsset.Dispose();
			}
			else
			{
				TextAsset localAssetTxt = localAsset.assetBundle.mainAsset as TextAsset;
				List<AssetFileDes> localFiles = getAllFileDes(localAssetTxt);
				foreach (AssetFileDes file in localFiles)
				{
					currentAssetFiles.Add(file.fileName, file);
				}
				localAsset.assetBundle.Unload(true);
				localAsset.Dispose();
			}
			string serverAssetList = serverURL + GetVersionName(ClientUpdate.assetListFileName, versionFile);
			Debug.Log("serverAssetList = " + serverAssetList);
			WWW serverAsset = new WWW(serverAssetList);
			yield return serverAsset;
			if (serverAsset.error != null)
			{
				Debug.LogError("服务端文件列表访问失败");
				view.SetInfo(LanguageManager.GetWord("UpdateView.ListFail"));
				serverAsset.Dispose();
				yield break;
			}
			TextAsset serverAssetTxt = serverAsset.assetBundle.mainAsset as TextAsset;
			checkDownloadFileList(serverAssetTxt);
			// On carrier data the size label gets the Wi-Fi tip and the button is shown. The
			// coroutine then waits a frame at a time until OnButtonClick sets NetWorkState to 3.
			if (downLoadList.Count > 0)
			{
				view.setSize(ClientUpdate.totalSize);
				if (NetWorkState == 2)
				{
					view.sizeLabel.text += " " + LanguageManager.GetWord("UpdateView.WiFiTip");
					view.button.SetActive(true);
				}
				while (NetWorkState == 2)
				{
					yield return 5;
				}
			}
			// Files are fetched one at a time and written to persistent storage as each arrives,
			// so after a failure the finished ones match their MD5 next run and are skipped. A
			// failure stops the coroutine without invoking call or writing the new version.
			foreach (AssetFileDes file in downLoadList)
			{
				WWW download = new WWW(serverURL + GetVersionName(file.fileName, versionFile));
				view.SetDownLoading(download, file.length, string.Empty);
				yield return download;
				if (download.error != null)
				{
					Debug.LogError("文件访问失败:" + serverURL + GetVersionName(file.fileName, versionFile));
					view.SetDownLoading(null, 0, "文件访问失败,");
					view.sizeLabel.text = LanguageManager.GetWord("UpdateView.DownFail");
					download.Dispose();
					yield break;
				}
				if (CreateFile(Application.persistentDataPath, file.fileName, download.bytes) == false)
				{
					Debug.LogError("存储下载的资源文件失败，请检查客户端空间:" + file.fileName);
					view.sizeLabel.text = LanguageManager.GetWord("UpdateView.StoreFail");
					view.SetDownLoading(null, 0, "存储资源文件失败，请检查客户端空间,");
					download.assetBundle.Unload(true);
					download.Dispose();
					yield break;
				}
				view.SetDownLoading(null, 0, string.Empty);
				download.assetBundle.Unload(true);
				download.Dispose();
			}
			// The file list and then the version file are written only after every download
			// succeeded, so the persisted version advances only once the files are on disk.
			if (CreateFile(Application.persistentDataPath, ClientUpdate.assetListFileName, serverAsset.bytes) == false)
			{
				Debug.LogError("存储下载的资源文件列表失败，请检查客户端空间:" + ClientUpdate.assetListFileName);
				view.sizeLabel.text = LanguageManager.GetWord("UpdateView.StoreFail");
				serverAsset.assetBundle.Unload(true);
				serverAsset.Dispose();
				yield break;
			}
			serverAsset.assetBundle.Unload(true);
			serverAsset.Dispose();
			if (CreateFile(Application.persistentDataPath, ClientUpdate.versionFileName, serverVersionAsset.bytes) == false)
			{
				Debug.LogError("存储下载的版本文件失败，请检查客户端空间:" + ClientUpdate.versionFileName);
				view.sizeLabel.text = LanguageManager.GetWord("UpdateView.StoreFail");
				serverVersionAsset.assetBundle.Unload(true);
				serverVersionAsset.Dispose();
				yield break;
			}
		}
		// Reached both after a completed update and when no update was needed. The lists are
		// cleared and updateFinish is set before call starts the next stage.
		serverVersionAsset.assetBundle.Unload(true);
		serverVersionAsset.Dispose();
		currentAssetFiles.Clear();
		downLoadList.Clear();
		updateFinish = true;
		view.HideArrow();
		LogFrame("game start 14:ClientStart END");
		if (call != null)
		{
			call();
		}
	}

	static int lastFrame;
	
	static float lastTime;
	
	/// <summary>
	/// Logs msg with the frames and real seconds elapsed since the previous call, then resets both
	/// marks. For example, a call at frame 130 after one at frame 100 reports use=30.
	/// </summary>
	private static void LogFrame(string msg)
	{
		Debug.Log(msg + "[frame=" + Time.frameCount + ",use=" + (Time.frameCount - lastFrame) + ",time=" + (Time.realtimeSinceStartup - lastTime) + "]");
		lastFrame = Time.frameCount;
		lastTime = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Resets the per-run lists and totalSize, keeps the screen awake during the update, and
	/// locates the view tree. When init is false, gameObject is kept across scene loads and the
	/// UIRoot prefab is instantiated under it at local z -30. When init is true, the caller must
	/// already have that hierarchy, because the Find path expects a "uiroot(Clone)/viewtree" child.
	/// </summary>
	private static void clientStartInit(GameObject gameObject, bool init = false)
	{
		currentAssetFiles.Clear();
		downLoadList.Clear();
		totalSize = 0;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		if (init == false)
		{
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
			addChild(gameObject, (GameObject)Resources.Load("zh_CN/prefab/ui/UIRoot"), -30f);
		}
		ViewTree.go = gameObject.transform.Find("uiroot(Clone)/viewtree").gameObject;
		Viewport.go = gameObject.transform.Find("uiroot(Clone)/viewtree").gameObject;
		storeDir = new DirectoryInfo(Application.persistentDataPath + "/");
		updateInit = true;
	}

	/// <summary>
	/// Parses the persisted version file into localApkVersion and localAssetVersion. On error both
	/// keep their previous values; the WWW is disposed on either path.
	/// </summary>
	private static void updateLocalVersion(WWW versionAsset)
	{
		if (versionAsset.error != null)
		{
			Debug.LogError("获取本地版本文件失败");
			versionAsset.Dispose();
		}
		else
		{
			TextAsset txt = versionAsset.assetBundle.mainAsset as TextAsset;
			string[] vers = getVersionString(txt.text);
			if (vers.Length == 2)
			{
				localApkVersion = vers[0];
				localAssetVersion = vers[1];
			}
			txt = null;
			versionAsset.assetBundle.Unload(true);
			versionAsset.Dispose();
		}
	}

	/// <summary>
	/// When the package is newer than what is persisted, deletes everything in persistent storage
	/// so downloaded bundles cannot take precedence over packaged ones in GetLocalAssetBundlePath.
	/// APK versions are compared as strings and asset versions with ParserVersion. For example, the
	/// empty localApkVersion of a fresh install compares below any packaged value, so the wipe
	/// runs. The packaged version file is then stored in persistent storage so the next start reads
	/// the same versions.
	/// </summary>
	private static void checkOldRes(TextAsset txt, WWW apkVersionAsset)
	{
		string[] vers = getVersionString(txt.text);
		if (vers.Length == 2)
		{
			streamingApkVersion = vers[0];
			streamingAssetVersion = vers[1];
		}
		//判断data中的资源版本是否一致
		if (streamingApkVersion.CompareTo(localApkVersion) > 0 || ClientUpdate.ParserVersion(streamingAssetVersion, localAssetVersion) > 0)
		{
			if (storeDir.Exists)
			{
				DirectoryInfo[] directories = storeDir.GetDirectories();
				foreach (DirectoryInfo dir in directories)
				{
					dir.Delete(true);
				}
				FileInfo[] files = storeDir.GetFiles();
				foreach (FileInfo file in files)
				{
					file.Delete();
				}
			}
			localAssetVersion = streamingAssetVersion;
			//拷贝版本文件，处理本地存储的资源版本和程序自带的资源版本不一致问题（及时更新资源）
			string persistFilePath = Application.persistentDataPath + "/" + versionFileName;
			string streamingFilePath = Application.streamingAssetsPath + "/" + versionFileName;
			// On Android the packaged file is reachable only through WWW, so its downloaded bytes
			// are written. In the editor File.Copy works on the real path, and its target cannot
			// exist yet because storage was just wiped.
			if (Application.platform == RuntimePlatform.Android)
			{
				CreateFile(Application.persistentDataPath, ClientUpdate.versionFileName, apkVersionAsset.bytes);
			}
			else if (Application.platform == RuntimePlatform.WindowsEditor && File.Exists(streamingFilePath))
			{
				File.Copy(streamingFilePath, persistFilePath);
			}
		}
		txt = null;
		apkVersionAsset.assetBundle.Unload(true);
		apkVersionAsset.Dispose();
	}

	/// <summary>
	/// Builds downLoadList and totalSize from the server list. A file already in persistent storage
	/// with the listed MD5 is skipped. Otherwise it is queued when the local list lacks it, when
	/// its local-list MD5 differs, or, on the Windows player, when its name contains BinData. A
	/// file absent from storage whose local-list MD5 matches is taken to be in the package and is
	/// not queued. The files string only feeds the log.
	/// </summary>
	private static void checkDownloadFileList(TextAsset txt)
	{
		List<AssetFileDes> serverFiles = getAllFileDes(txt);
		string files = string.Empty;
		foreach (AssetFileDes file in serverFiles)
		{
			string fullName = Application.persistentDataPath + "/" + file.fileName;
			if (File.Exists(fullName))
			{
				string md5str = GetMD5HashFromFile(fullName);
				if (file.md5.Equals(md5str))
				{
					files += fullName;
					files += " \n";
					continue;
				}
			}
			if (currentAssetFiles.ContainsKey(file.fileName))
			{
				AssetFileDes localFile = currentAssetFiles[file.fileName];
				if (file.md5.Equals(localFile.md5) == false || (Application.platform == RuntimePlatform.WindowsPlayer && file.fileName.Contains("BinData")))
				{
					//增加windows版本更新配置文件（WindowsPlayer/BinData）
					downLoadList.Add(file);
					totalSize += file.length;
				}
			}
			else
			{
				downLoadList.Add(file);
				totalSize += file.length;
			}
		}
		Debug.Log("持久化路径已存在且MD5相同的有： files = " + files);
	}

	/// <summary>
	/// Builds an asset's path relative to serverURL under root. With version cleared first,
	/// "Version.assetbundle" becomes "StreamingAssets/Version.assetbundle".
	/// </summary>
	public static string GetVersionName(string fileName, string version)
	{
		version = null;
		if (version == null)
		{
			return root + "/" + fileName;
		}
		//本次客户端和服务器目录有变化
		return root + "/" + version + "/StreamingAssets/" + fileName;
	}

	public static string GetLocalAssetBundlePath(string assetsName)
	{
		string localPath;
		if (File.Exists(Application.persistentDataPath + "/" + assetsName))
		{
			localPath = persistentDataPath + assetsName;
		}
		else
		{
			localPath = dataPathURL + assetsName;
		}
		return localPath;
	}

	/// <summary>
	/// Dropping empty entries also removes blank lines, so each remaining entry is one non-empty
	/// line.
	/// </summary>
	private static string[] getLineString(string str)
	{
		//支持不同平台的回车换行
		return str.Split(new char[]
		{
			'\r',
			'\n'
		}, StringSplitOptions.RemoveEmptyEntries);
	}

	/// <summary>
	/// Expects exactly two non-empty lines of the form label:value and keeps the text after the
	/// first colon of each. For example, "a:1.0.2\r\nb:1.0.5" gives {"1.0.2", "1.0.5"}. Any other
	/// line count leaves both entries null, and a line without a colon makes the index throw.
	/// </summary>
	private static string[] getVersionString(string str)
	{
		//支持不同平台的回车换行
		string[] temp = str.Split(new char[]
		{
			'\r',
			'\n'
		}, StringSplitOptions.RemoveEmptyEntries);
		string[] verStr = new string[2];
		if (temp.Length == 2)
		{
			verStr[0] = temp[0].Split(':')[1];
			verStr[1] = temp[1].Split(':')[1];
		}
		return verStr;
	}

	/// <summary>
	/// Reads the list as consecutive groups of three lines, with the third line of each group
	/// parsed as an integer length. The loop bound drops an incomplete tail: 7 lines give two
	/// entries from the first six, and the seventh is ignored after the warning.
	/// </summary>
	private static List<AssetFileDes> getAllFileDes(TextAsset txt)
	{
		string[] st = getLineString(txt.text);
		List<AssetFileDes> list = new List<AssetFileDes>();
		if (st.Length % 3 != 0)
		{
			Debug.LogWarning("文件列表解析格式错误");
		}
		for (int i = 0; i < st.Length - 2; i += 3)
		{
			AssetFileDes file = new AssetFileDes(st[i], st[i + 1], int.Parse(st[i + 2]));
			list.Add(file);
		}
		return list;
	}

	/// <summary>
	/// Writes bytes to path/fileName, creating any missing folders and overwriting an existing
	/// file. Returns false only for an IOException; other exceptions propagate. The stream is
	/// closed in finally on both outcomes.
	/// </summary>
	private static bool CreateFile(string path, string fileName, byte[] bytes)
	{
		Stream sw = null;
		string fullName = path + "/" + fileName;
		// The folder is everything before the last '/', so "UI/Font/SimHei.assetbundle" creates
		// "UI/Font" under path.
		string dirName = fullName.Substring(0, fullName.LastIndexOf("/"));
		bool result;
		try
		{
			DirectoryInfo di = new DirectoryInfo(dirName);
			if (di.Exists == false)
			{
				di.Create();
			}
			FileInfo fi = new FileInfo(fullName);
			sw = new FileStream(fi.FullName, FileMode.Create, FileAccess.Write);
			sw.Write(bytes, 0, bytes.Length);
			sw.Flush();
			result = true;
		}
		catch (IOException e)
		{
			Debug.LogError("写文件失败:" + e.Message);
			result = false;
		}
		finally
		{
			if (sw != null)
			{
				sw.Close();
				sw.Dispose();
			}
		}
		return result;
	}

	/// <summary>
	/// Creates an empty GameObject. When parent is given, places it under parent at local z = layer
	/// with identity rotation, unit scale and the parent's layer; with a null parent it stays at
	/// the scene root.
	/// </summary>
	public static GameObject addChild(GameObject parent, float layer = 0f)
	{
		GameObject go = new GameObject();
		if (parent != null)
		{
			Transform transform = go.transform;
			transform.parent = parent.transform;
			transform.localPosition = new Vector3(0f, 0f, layer);
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}
	
	/// <summary>
	/// State 2 becomes 3, which releases the download wait in ClientStart, and the button hides
	/// itself. State 0 opens OpenURL, and other states do nothing.
	/// </summary>
	public static void OnButtonClick(GameObject obj)
	{
		if (NetWorkState == 0)
		{
			Application.OpenURL(OpenURL);
		}
		if (NetWorkState == 2)
		{
			NetWorkState = 3;
			obj.SetActive(false);
		}
	}

	/// <summary>
	/// Page opened by the button in state 0, chosen by platform.
	/// </summary>
	public static string OpenURL
	{
		get
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return "https://msg.example";
			}
			if (Application.platform == RuntimePlatform.WindowsPlayer)
			{
				return "http://172.16.10.139/download/mobile";
			}
			if (Application.platform == RuntimePlatform.WindowsEditor)
			{
				return "http://172.16.10.139/download/mobile";
			}
			return "http://cdn.example/mobile";
		}
	}

	/// <summary>
	/// Same placement as the other overload, but instantiates prefab. A null result from the cast
	/// is returned without parenting.
	/// </summary>
	public static GameObject addChild(GameObject parent, GameObject prefab, float layer = 0f)
	{
		GameObject go = UnityEngine.Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform transform = go.transform;
			transform.parent = parent.transform;
			transform.localPosition = new Vector3(0f, 0f, layer);
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>
	/// Returns the file's MD5 as 32 lowercase hex characters; checkDownloadFileList compares it
	/// with Equals, so list entries must use the same lowercase form. Any failure, including a
	/// missing file, is rethrown as a plain Exception carrying the original message.
	/// </summary>
	public static string GetMD5HashFromFile(string fileName)
	{
		string hash;
		try
		{
			FileStream file = new FileStream(fileName, FileMode.Open);
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] retVal = md5.ComputeHash(file);
			file.Close();
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < retVal.Length; i++)
			{
				sb.Append(retVal[i].ToString("x2"));
			}
			hash = sb.ToString();
		}
		catch (Exception ex)
		{
			throw new Exception("GetMD5HashFromFile() fail,error:" + ex.Message);
		}
		return hash;
	}
}
