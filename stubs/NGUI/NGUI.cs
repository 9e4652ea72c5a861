// Stand-in for NGUI (Assets/NGUI, compiled with the project's sources as Unity does): only the widgets and
// helpers that the project's code calls.
using UnityEngine;

public class UILabel : MonoBehaviour
{
	public string text = string.Empty;
}

public class UISprite : MonoBehaviour
{
}

public class UIPanel : MonoBehaviour
{
	public Vector4 baseClipRegion;
}

public class UIToggle : MonoBehaviour
{
}

public class EventDelegate
{
}

public static class NGUITools
{
	//the component of type T on the object at path below go
	public static T FindInChild<T>(GameObject go, string path)
	{
		return go.transform.Find(path).GetComponent<T>();
	}

	public static void SetActive(this Component component, bool state)
	{
		component.gameObject.SetActive(state);
	}
}
