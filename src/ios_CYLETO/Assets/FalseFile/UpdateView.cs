/*
 * Drives the startup update screen: openView builds the loading panel from a prefab, setSize and
 * SetDownLoading feed download totals, and UpdateDownLoadSize redraws the bar and runs a 30-second
 * stall and network watchdog. A separate confirm dialog, prepared by InitConfirmView, offers only
 * an OK that quits the application, and the watchdog opens it with an error text. All of this
 * state sits on one lazily created instance shared by these calls, so openView must run before the
 * setters. closeView tears down both views and drops the instance.
 */
using System;
using UnityEngine;
using com.game.module;
using com.game;
using com.game.manager;
using com.u3d.bases.display;

public class UpdateView 
{
	private static UpdateView instance;
	public UnityEngine.GameObject obj;
	/// <summary>
	/// Created on first access; after closeView clears it, the next access builds a fresh instance
	/// with no view.
	/// </summary>
	public static UpdateView Instance{
		get
		{
			if(instance == null)
			{
				instance = new UpdateView();
			}
			return instance;
		}
	}

	public string url{
		get{
			return "UI/Loading/LoadingView.assetbundle";
		}
	}

	public string ConfirmViewUrl{
		get{
			return "UI/Confirm/ConfirmView.assetbundle";
		}
	}
	
	/// <summary>
	/// Instantiates the dialog only once and reuses an existing copy. OK is moved and wired to
	/// quit, while close, checkbox and cancel are hidden. The dialog starts hidden on the TopUI
	/// layer until OpenConfirmView shows it.
	/// </summary>
	public void InitConfirmView(GameObject view, Transform parentTrans)
	{
		if(confirmObj == null)
		{
		    confirmObj = GameObject.Instantiate(view) as GameObject;
		}
		
		if(confirmObj == null)
		{
			return ;
		}

		btnOk = NGUITools.FindInChild<Button>(confirmObj, "btn_ok");
		btnCancel = NGUITools.FindInChild<Button>(confirmObj, "btn_cancel");
		btnClose = NGUITools.FindInChild<Button>(confirmObj, "btn_close");
		labTips = NGUITools.FindInChild<UILabel>(confirmObj, "tips");
		checkBtn = NGUITools.FindInChild<UIToggle>(confirmObj, "chkNextTips");
		btnOk.transform.localPosition = new Vector3(-3.5f,-97f,0f);
		btnOk.onClick = OkOnClick;
		btnClose.SetActive(false);
		checkBtn.SetActive(false);
		btnCancel.SetActive(false);

		if(parentTrans != null)
		{
			confirmObj.transform.parent = parentTrans;
		}
		
		confirmObj.transform.localPosition = new Vector3(0, 0, 0);
		confirmObj.transform.localRotation = Quaternion.identity;
		confirmObj.transform.localScale = Vector3.one;
		
		SetLayer(confirmObj, LayerMask.NameToLayer("TopUI"));
		
		confirmObj.SetActive(false);
	}
	
	/// <summary>
	/// Needs InitConfirmView first; otherwise it only logs and nothing is shown.
	/// </summary>
	public void OpenConfirmView(string strContent)
	{
		if(confirmObj != null)
		{
			confirmObj.SetActive(true);
			labTips.text = strContent;
		}
		else
		{
			Debug.Log("确定按钮界面是空的，不能打开");
		}
	}

	private void OkOnClick(GameObject go)
	{
		Debug.Log("点击了确定，将要退出游戏");
		Application.Quit();
	}

	/// <summary>
	/// Clearing every cached reference lets a later InitConfirmView build a new dialog instead of
	/// reusing a destroyed one.
	/// </summary>
	public void CloseConfirmView()
	{
		if(confirmObj != null)
		{
		    confirmObj.SetActive(false);
		    GameObject.Destroy(confirmObj);
		}
		confirmObj = null;
		btnOk = null;
		btnCancel = null;
		btnClose  = null;
		labTips   = null;
		checkBtn  = null;
	}
		
	/// <summary>
	/// Every child path must exist in the prefab: a missing one makes Find return null, and the
	/// following component access throws. Only the asset size label starts visible, showing the
	/// update-check text.
	/// </summary>
	public void openView(GameObject view){
		obj = GameObject.Instantiate(view) as GameObject;
		 //loading进度条
        //模糊的图片
        mask = obj.transform.Find("center/offset/Bottom/loading/foreground").gameObject.GetComponent<UIPanel>();
        //移动的图片
        gb = obj.transform.Find("center/offset/Bottom/loading/gb").gameObject.GetComponent<UISprite>();
        labelLoading = obj.transform.Find("center/offset/Bottom/LoadingInfo/loadinglabel").gameObject.GetComponent<UILabel>();
        labelLoading.gameObject.SetActive(false);
        percentLabel = obj.transform.Find("center/offset/Bottom/LoadingInfo/percent").gameObject.GetComponent<UILabel>();
        percentLabel.gameObject.SetActive(false);  //百分比

        sizeLabel = obj.transform.Find("center/offset/Bottom/LoadingInfo/size").gameObject.GetComponent<UILabel>();
        sizeLabel.gameObject.SetActive(false);//进度条文本

        labelLoading = obj.transform.Find("center/offset/Bottom/LoadingInfo/loadinglabel").gameObject.GetComponent<UILabel>();
        labelLoading.gameObject.SetActive(false);//更新完成的文本
        curVersion = obj.transform.Find("center/offset/TopRight/current_version").gameObject.GetComponent<UILabel>();
        curVersion.gameObject.SetActive(false);//当前版本

        lastVersion = obj.transform.Find("center/offset/TopRight/last_version").gameObject.GetComponent<UILabel>();
        lastVersion.gameObject.SetActive(false);//更新版本
        
		size = obj.transform.Find("center/offset/Bottom/LoadingInfo/asset_size").gameObject.GetComponent<UILabel>();
		size.gameObject.SetActive(true);
		size.text = LanguageManager.GetWord("UpdateView.CheckUpdateInfo");
		_bottomGameObject = obj.transform.Find("center/offset/Bottom").gameObject;
		// Only the bottom strip is moved to TopUI, not the whole loading view.
		SetLayer(_bottomGameObject, LayerMask.NameToLayer("TopUI"));
        button = obj.transform.FindChild("center/offset/Bottom/button").gameObject;
        //模型的进度条
		model_foreground = obj.transform.FindChild("center/offset/Model/foreground").GetComponent<UISprite>();
		waiting_foreground = obj.transform.FindChild("center/offset/TopLeft/waiting/foreground").GetComponent<UISprite>();

		GameObject dotawaitingView_dotawaiting = obj.transform.FindChild("center/offset/DotawaitingView/dotawaiting").gameObject;
		if(dotawaitingView_dotawaiting != null) 
		{
			dotawaitingView_dotawaiting.SetActive(false);
		}

		Debug.Log("game start:open UpdateView END[frame=" + Time.frameCount + ",total time=" + (Time.realtimeSinceStartup - com.game.start.AppStart.startTime) + "]");
	}

	public void SetInfo(String info){
		size.text = info;
	}

	/// <summary>
	/// Also closes the confirm dialog and clears the singleton.
	/// </summary>
	public void closeView(){
		if(obj!=null){
			obj.SetActive(false);
			GameObject.Destroy(obj);
		}
		obj = null;
		labelLoading = null;
		size = null;
		curVersion = null;
		lastVersion = null;
		instance = null;
		CloseConfirmView();

	}

	public void setCurrentVersion(string version){
		curVersion.text = LanguageManager.GetWord("UpdateView.CurrentVersion") + version;
		curVersion.gameObject.SetActive(true);
	}

	public void setLastVersion(string version){
		lastVersion.text = LanguageManager.GetWord("UpdateView.LastVersion") + version;
		lastVersion.gameObject.SetActive(true);
	}

	/// <summary>
	/// Shows the total size and resets the byte and percent labels. totalSize is kept as a float,
	/// so the ratio in UpdateDownLoadSize is not integer division.
	/// </summary>
	public void setSize(int bytes)
	{
		size.text = LanguageManager.GetWord("UpdateView.DataSize") + getBytesDes(bytes);
		size.gameObject.SetActive(true);
		
		totalSize = bytes;

		labelLoading.gameObject.SetActive(true);
		labelLoading.text = LanguageManager.GetWord("UpdateView.DownloadSize");
		
		sizeLabel.gameObject.SetActive(true);
		sizeLabel.text = getBytesDes(downloadSize);
		
		percentLabel.gameObject.SetActive(true);
		percentLabel.text = "0.00%";
	}

	/// <summary>
	/// Received bytes are the finished files plus the current request's share. For example,
	/// downloadSize 1000000 and curBytes 500000 at progress 0.5 give 1250000; over a totalSize of
	/// 2000000 that is 0.625, shown as 62.5%.
	/// </summary>
	public void UpdateDownLoadSize()
	{
		if(obj!=null && curWWW!=null)
		{
		    int rcvBytes = downloadSize;
		    rcvBytes += (int)(curWWW.progress * curBytes);

		    float percent = rcvBytes / totalSize;

		    // Truncates to a percentage with two decimals: 0.12345 becomes 1234, then 12.34.
		    percent = (int)(percent*10000)/100f;

		    float pres = percent / 100;
		    Vector4 m = mask.baseClipRegion;
            // The clip region and the moving sprite scale with the fraction, reaching 590 and 538
            // units at 100%; at 12.34% the clip x is about 72.8.
            m.x = 590f * pres ;
            gb.transform.localPosition = new Vector3( 538 * pres , -33,0);
            mask.baseClipRegion = m;

		    sizeLabel.text = getBytesDes(rcvBytes);
		    percentLabel.text = percent + "%";
		     
		    // Any visible change in the percent text restarts the stall timer, so the timer only
		    // reaches 30 seconds when the text has stood still that long.
		    if(0 != string.Compare(preRecord, percentLabel.text))
		    {
		    	timeCheckNetWork = 0;
			}
			
		    preRecord = percentLabel.text;
		}

		// Once any check opens the dialog, checkNetWork stays true and the watchdog never runs
		// again for this instance.
		if(checkNetWork == false)
		{
			timeCheckNetWork += Time.deltaTime;
			
			if(timeCheckNetWork >= 30)
			{
				// 每30秒检查一次
				timeCheckNetWork = 0;
				
				// A stored download error takes priority over the stall and reachability checks.
				if(strErrMsg != string.Empty)
				{
					OpenConfirmView(strErrMsg + "请按‘确定’退出游戏！");
						
					checkNetWork = true;
					strErrMsg = string.Empty;
					return;
				}
				
				// The stall message needs both views; without the confirm dialog the check falls
				// through to the reachability test.
				if(obj!=null && confirmObj != null)
				{
					if(0 == String.Compare(preRecord, percentLabel.text))
					{
					    Debug.Log("30 秒钟百分比没有变化，准备调用确定界面, precentRecord = " + preRecord);
						OpenConfirmView("亲爱的玩家，您的网络不给力哦，请按‘确定’退出游戏重试！");
						
					    checkNetWork = true;
					    strErrMsg = string.Empty;
					    return;
					}
				}
					
			    if(Application.internetReachability == NetworkReachability.NotReachable)
			    {
				    Debug.Log("网络异常，准备打开确定界面");
				    OpenConfirmView("网络异常，请按‘确定’退出游戏！");

			        checkNetWork = true;
			        strErrMsg = string.Empty;
				}
			}
		}
	}
	
	public void HideArrow()
	{
		if(gb != null)
		{
			gb.gameObject.SetActive(false);
		}
	}
	
	public void SetNewApkVersion()
	{
		size.text = LanguageManager.GetWord("UpdateView.NewApkVersion");
	}
	
	/// <summary>
	/// Adds the previous request's full size to the finished total before swapping in the new
	/// request, so each call marks the last file as done; the first call adds 0. An empty error
	/// string means no error.
	/// </summary>
	public void SetDownLoading(UnityEngine.WWW www,int bytes, string strError = "")
	{
		downloadSize += curBytes;
		curWWW = www;
		curBytes = bytes;

		strErrMsg = strError;

		if(strErrMsg != string.Empty)
		{
			Debug.Log("UpdateView::SetDownLoading(), strErrMsg = " + strErrMsg);
		}

		UpdateDownLoadSize();
	}
	
	/// <summary>
	/// Units step by 1024: 500 gives "500B", 2048 gives "2KB", and 3500000 is 3.3378 MB, truncated
	/// to "3.33MB". KB values are whole numbers because of integer division.
	/// </summary>
	private string getBytesDes(int bytes)
	{
		if(bytes<1024)
		{
			return bytes + "B";
		}else if((bytes/1024) < 1024)
		{
			return bytes/1024 + "KB";
		}else{
			float mbSize = bytes/1024f/1024f;
			return (int)(mbSize*100)/100f + "MB";
		}
	}
	
	/// <summary>
	/// Recurses depth-first, so the object and every descendant get the layer.
	/// </summary>
	public static void SetLayer(GameObject go,int layer)
	{
	    go.layer = layer;
		Transform t = go.transform;
		for (int i = 0, imax = t.childCount; i < imax; ++i)
		{
			Transform child = t.GetChild(i);
			SetLayer(child.gameObject, layer);
		}
	}

	
	public UILabel labelLoading;
	UILabel percentLabel;
	public UILabel sizeLabel;
	UILabel size;
	UILabel curVersion;
	UILabel lastVersion;
	private UISprite model_foreground;
	private UISprite waiting_foreground;

	/// <summary>
	/// Seconds since the percent text last changed or since the last check, compared against 30.
	/// </summary>
	protected float timeCheckNetWork = 0;
	/// <summary>
	/// Latches true after the dialog opens, which ends the watchdog.
	/// </summary>
	protected bool checkNetWork = false;

	private GameObject confirmObj = null;
	
	private Button btnCancel = null;
	private Button btnClose = null;
	private Button btnOk = null;
	private UILabel labTips = null;
	private UIToggle checkBtn;

	int 	curBytes;		//本次下载大小
	int  	downloadSize;		//当前已经下载的大小
	float   totalSize;		//下载总大小
	WWW curWWW;
	private UISprite gb;
	private UIPanel mask;
	public UnityEngine.GameObject button{get;private set;}
	private GameObject _bottomGameObject;
	
	/// <summary>
	/// Holds the error from the latest SetDownLoading until the watchdog shows it.
	/// </summary>
	private string strErrMsg = string.Empty;

	/// <summary>
	/// Percent text from the previous update, used to detect changes.
	/// </summary>
	private string preRecord = string.Empty;
}
