using UnityEngine;
using com.game.module;
using com.game.module.mainCity;
using com.game.module.testFight;
using com.game.vo;
using com.game.data;
using com.game.module.core;
using com.game;
using com.game.cfg;
using com.u3d.bases.display;
using com.u3d.bases.display.character;
using com.game.start;
using com.game.manager;

namespace com.game.module
{
	[AddComponentMenu("NGUI/UI/Viewport")]
	public class Viewport:MonoBehaviour
	{
		public static GameObject go;
		void Awake(){
			go = gameObject;
		}
	}
}
