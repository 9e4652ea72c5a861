/*
 * Exposes the GameObject carrying this component through a static field, assigned in Awake.
 */
using UnityEngine;

namespace com.game.module
{
	[AddComponentMenu("NGUI/UI/ViewTree")]
	public class ViewTree:MonoBehaviour
	{
		
		public static GameObject go;
		
		void Awake(){
			go = gameObject;
		}
	}
}
