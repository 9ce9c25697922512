/*
 * Holds a DNA count capped at DnaMax, with availability flags and counts for each mutation type,
 * all reached through a scene-wide singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MutationSelector : MonoBehaviour
{
	public int Dna;
	public int DnaMax;
	public bool InfiniteDna;
	/// <summary>
	/// Both dictionaries start with one entry for every MutationType value (false and 0), so
	/// indexing by any enum value finds a key.
	/// </summary>
	public Dictionary<MutationType, bool> AvailableMutations = Enum.GetValues(typeof(MutationType)).Cast<MutationType>().ToDictionary(m => m, m => false);
	public Dictionary<MutationType, int> MutationCounts = Enum.GetValues(typeof(MutationType)).Cast<MutationType>().ToDictionary(m => m, m => 0);

	public static MutationSelector Instance => ComponentSingleton<MutationSelector>.Instance;

	public void GainDna(int amount)
	{
		// DNA above the cap is dropped: Dna 8, DnaMax 10 and GainDna(5) give 10.
		Dna = Mathf.Min(Dna + amount, DnaMax);
	}
}
