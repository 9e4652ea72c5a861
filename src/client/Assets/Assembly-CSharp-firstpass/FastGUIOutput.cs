/*
 * Component that carries a public integer-to-integer dictionary named references.
 */
using System.Collections.Generic;
using UnityEngine;

public class FastGUIOutput : MonoBehaviour
{
	public Dictionary<int, int> references = new Dictionary<int, int>();
}
