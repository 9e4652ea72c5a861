/*
 * Publishes this component's GameObject through a static field set in Awake.
 */
using UnityEngine;
using com.game.module;
using com.game;
using com.u3d.bases.display;
using com.game.start;
using com.game.manager;

namespace com.game.module
{
	[AddComponentMenu("NGUI/UI/Viewport")]
	public class Viewport:MonoBehaviour
	{
		public static GameObject go;
		void Awake(){
			// Each Awake overwrites the field, so the last instance wins.
			go = gameObject;
		}
	}
}
