/*
 * Tracks humans for a kill condition: living ones listed at most once, killed ones moved to a
 * second list.
 */
using System.Collections.Generic;
using UnityEngine;

public class EndGameCondition : MonoBehaviour
{
	public KillHumanCondition KillHumanCondition = new KillHumanCondition();
}

public class KillHumanCondition
{
	public readonly List<HumanBehaviour> Humans = new List<HumanBehaviour>();
	public readonly List<HumanBehaviour> Killed = new List<HumanBehaviour>();

	public void Add(HumanBehaviour human)
	{
		if (!Humans.Contains(human))
		{
			Humans.Add(human);
		}
	}

	public void Remove(HumanBehaviour human)
	{
		Humans.Remove(human);
	}

	public void Kill(HumanBehaviour human)
	{
		Remove(human);
		// Killed accepts repeats, and Kill removes from Humans even a human that was never added.
		Killed.Add(human);
	}
}
