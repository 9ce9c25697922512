/*
 * A serializable reward that adds its configured DNA amount to the mutation selector singleton
 * when given.
 */
using System;
using UnityEngine;

[Serializable]
public class BonusReward
{
	[SerializeField]
	private int dna;

	public void GiveReward()
	{
		ComponentSingleton<MutationSelector>.Instance.GainDna(dna);
	}
}
