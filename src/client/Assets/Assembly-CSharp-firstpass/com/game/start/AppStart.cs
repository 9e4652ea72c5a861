/*
 * Boots the client. Start runs ClientUpdate.ClientStart with APP_Start as its callback, and
 * APP_Start then loads the game code from a bundle. The loaded assembly is kept in MainAssembly,
 * and its com.game.Main component is added to this object.
 */
using System;
using System.Collections;
using System.Reflection;
using Assets.Plugins;
using com.game;
using com.game.manager;
using com.u3d.bases.controller;
using UnityEngine;

namespace com.game.start
{
	public class AppStart : MonoBehaviour
	{	
		public static readonly string codeLibFileName = "Code/Assembly-CSharp.assetbundle";
		
		public static Assembly MainAssembly;
		
		public static int RunMode = 1;
		
		public static int ServerType = 1;//1: cdn 2:内网
		
		public static float startTime;
		
		private IEnumerator Start()
		{
			startTime = Time.realtimeSinceStartup;
			Debug.Log("game start:time=" + startTime);
			// On Android both modes are forced to 1 before the update begins.
			if (Application.platform == RuntimePlatform.Android)
			{
				RunMode = 1;
				ServerType = 1;
			}
			Application.targetFrameRate = 40;
			yield return StartCoroutine(ClientUpdate.ClientStart(gameObject, APP_Start));
		}
		
		/// <summary>
		/// Refreshes the update screen's download size every frame.
		/// </summary>
		private void Update()
		{
			UpdateView.Instance.UpdateDownLoadSize();
		}
		
		public void APP_Start()
		{
			StartCoroutine(LoadMain());
		}
		
		public IEnumerator LoadMain()
		{
			Debug.Log("game start 15: Load Main[total frame=" + Time.frameCount + "]");
			// The code bundle prefers a downloaded copy, so an update can replace the game code.
			// The raw bytes are loaded as an assembly; on an exception the stack trace is logged
			// and the bundle stays loaded.
			string codeAssetPath = ClientUpdate.GetLocalAssetBundlePath(codeLibFileName);
			WWW www = new WWW(codeAssetPath);
			yield return www;
			if (www.error != null)
			{
				www.Dispose();
				Debug.LogError("脚本文件加载错误");
				yield break;
			}
			AssetBundle bundle = www.assetBundle;
			TextAsset txt = bundle.mainAsset as TextAsset;
			try
			{
				Assembly assembly = Assembly.Load(txt.bytes);
				MainAssembly = assembly;
				Type type = assembly.GetType("com.game.Main");
				gameObject.AddComponent(type);
				bundle.Unload(false);
				www.Dispose();
			}
			catch (Exception e)
			{
				Debug.Log("Exception" + e.StackTrace);
				yield break;
			}
			Debug.Log("game start 16: Load Main END[frame=" + Time.frameCount + "]");
		}
	}
}
