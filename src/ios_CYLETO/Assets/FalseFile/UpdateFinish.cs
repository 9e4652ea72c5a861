/*
 * Declares a global delegate type that takes no arguments and returns nothing.
 */
using UnityEngine;


public delegate void UpdateFinish();
