/*
 * Passes each click to the onClick handler with this game object; without one, clicks are ignored.
 */
using UnityEngine;

namespace com.u3d.bases.display
{
	public class Button : MonoBehaviour
	{
		public delegate void VoidDelegate(GameObject go);
		
		public VoidDelegate onClick;
		
		//点击时收到的消息
		public void OnClick()
		{
			if (onClick != null)
			{
				onClick(gameObject);
			}
		}
	}
}
