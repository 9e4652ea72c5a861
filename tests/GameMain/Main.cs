// The tests' own data: the game's main code that AppStart.LoadMain adds; Start notes the object it runs on.
using UnityEngine;

namespace com.game
{
	public class Main : MonoBehaviour
	{
		/// <summary>
		/// Static, so the test reads it through reflection without an instance.
		/// </summary>
		public static GameObject startedOn;

		void Start()
		{
			startedOn = gameObject;
		}
	}
}
