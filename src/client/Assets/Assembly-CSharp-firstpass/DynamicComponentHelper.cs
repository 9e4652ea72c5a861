/*
 * Adds a component to this GameObject by full type name, resolved in the assembly AppStart loaded
 * into MainAssembly.
 */
using System;
using com.game.start;
using UnityEngine;

namespace Assets.Plugins
{
	public class DynamicComponentHelper : MonoBehaviour
	{
		public Component AddComponent(string componentClassFullName)
		{
			Type type = AppStart.MainAssembly.GetType(componentClassFullName);
			return gameObject.AddComponent(type);
		}
	}
}
