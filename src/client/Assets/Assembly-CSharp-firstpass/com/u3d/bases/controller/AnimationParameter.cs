/*
 * Unity component holding a warning flag and an animation speed as public fields, which Unity
 * serializes and shows in the inspector.
 */
using UnityEngine;

namespace com.u3d.bases.controller
{
	public class AnimationParameter : MonoBehaviour
	{
		public bool IsWarning;

		public float AnimationXSpeed;
	}
}
