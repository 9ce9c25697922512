/*
 * Lets a character use interactables; readiness is just whether this component is enabled, and the
 * state and interaction calls expect a DoorBehaviour on the target.
 */
using UnityEngine;

public enum InteractableState
{
	Inactive,
	Active
}

public class Interact : MonoBehaviour
{
	public bool IsReady()
	{
		return enabled;
	}

	public BaseBehaviour GetInteractableBehaviour(GameObject interactable)
	{
		return interactable.GetComponent<BaseBehaviour>();
	}

	public InteractableState GetInteractableState(GameObject interactable)
	{
		return interactable.GetComponent<DoorBehaviour>().State;
	}

	public bool TryInteract(GameObject interactable)
	{
		// True when the door was unlocked and is now Active.
		return interactable.GetComponent<DoorBehaviour>().Open();
	}
}
