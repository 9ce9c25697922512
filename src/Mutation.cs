/*
 * Records the character mutation last applied and which mutations are allowed. Applying a mutation
 * asks the sibling CharacterBehaviour to start it and, when applyEffect is set, to apply its
 * effect.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterMutation : ScriptableObject
{
}

public class Mutation : MonoBehaviour
{
	[SerializeField]
	private List<CharacterMutation> allowed = new List<CharacterMutation>();

	public CharacterMutation Current { get; private set; }

	public bool CanUseMutation(CharacterMutation mutation)
	{
		return allowed.Contains(mutation);
	}

	public void Mutate(CharacterMutation mutation, bool playAnimation, bool applyEffect)
	{
		Current = mutation;
		var behaviour = GetComponent<CharacterBehaviour>();
		behaviour.OnMutationStart(mutation, playAnimation);
		if (applyEffect)
		{
			behaviour.ApplyMutationEffect(mutation);
		}
	}
}
