/*
 * Contract for something that can be started and that reports its end through a list of callbacks.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IPlay
{
	void Begin ();
	 List<EventDelegate> OnEnd { get; }
}
