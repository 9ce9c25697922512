/*
 * Tracks a patrol state that can be suspended: Interrupt saves the active state and Resume
 * restores it.
 */
using UnityEngine;

public class Patroller : MonoBehaviour
{
	public enum PatrolState
	{
		None,
		Following,
		Acting,
		Pushed,
		Interrupted
	}

	private PatrolState interrupted;

	public PatrolState State { get; private set; }

	public void Interrupt()
	{
		// None is not saved, and neither is Interrupted, so a second Interrupt cannot overwrite
		// the saved state.
		if (State != PatrolState.None && State != PatrolState.Interrupted)
		{
			interrupted = State;
			State = PatrolState.Interrupted;
		}
	}

	public void Resume()
	{
		if (State == PatrolState.Interrupted)
		{
			State = interrupted;
		}
	}

	public void OnHitGround()
	{
		State = PatrolState.Following;
	}
}
