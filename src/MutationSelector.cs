using UnityEngine;

public class MutationSelector : MonoBehaviour
{
	public int Dna;
	public int DnaMax;

	public void GainDna(int amount)
	{
		Dna = Mathf.Min(Dna + amount, DnaMax);
	}
}
