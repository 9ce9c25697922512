/*
 * Fronts a character object: on Awake it caches sibling components in CharacterComponents, and it
 * forwards alert, target-lost, scared and idle events to the CharacterBehaviour on the same
 * object, looking it up on each call. OnDie freezes that behaviour when one is present, and
 * AfterStepping ends a step by setting the Mover's state.
 */
using UnityEngine;

public class Character : MonoBehaviour
{
	[SerializeField]
	private Trigger alertZone;

	public CharacterComponents Components { get; private set; }

	private void Awake()
	{
		// Built in Awake, so Components is null before then.
		Components = new CharacterComponents(this);
	}

	public void OnAlert(GameObject alert, Vector3 position, float radius)
	{
		GetComponent<CharacterBehaviour>().OnAlert(alert, position, radius);
	}

	public void OnTargetLost()
	{
		GetComponent<CharacterBehaviour>().OnTargetLost();
	}

	public void OnScared()
	{
		GetComponent<CharacterBehaviour>().OnScared();
	}

	public void OnIdle()
	{
		GetComponent<CharacterBehaviour>().OnIdle();
	}

	/// <summary>
	/// Reached by name through SendMessage, e.g. from Health when health drops to zero.
	/// </summary>
	private void OnDie()
	{
		CharacterBehaviour behaviour;
		if (gameObject.GetComponent(out behaviour))
		{
			behaviour.Freeze(true);
		}
	}

	public void AfterStepping(bool moving)
	{
		var mover = GetComponent<Mover>();
		// Only a mover still Stepping changes; moving true turns it into Moving, false into Stand,
		// and any other state is left alone.
		if (mover.State == MoveableState.Stepping)
		{
			mover.State = moving ? MoveableState.Moving : MoveableState.Stand;
		}
	}

	/// <summary>
	/// A snapshot of component references taken once at construction; a component missing from the
	/// object leaves its field null.
	/// </summary>
	public class CharacterComponents
	{
		public readonly Health Health;
		public readonly Stopper Stopper;
		public readonly Patroller Patroller;
		public readonly Interact Interact;
		public readonly Trigger AlertZone;
		public readonly AlertReporter AlertReporter;
		public readonly PhysicObjectThrower PhysicObjectThrower;
		public readonly Capsule Capsule;
		public readonly CharacterSignalProxy CharacterSignalProxy;

		public CharacterComponents(Character character)
		{
			Health = character.GetComponent<Health>();
			Stopper = character.GetComponent<Stopper>();
			Patroller = character.GetComponent<Patroller>();
			Interact = character.GetComponent<Interact>();
			// The alert zone comes from the serialized field, not from a component lookup.
			AlertZone = character.alertZone;
			AlertReporter = character.GetComponent<AlertReporter>();
			PhysicObjectThrower = character.GetComponent<PhysicObjectThrower>();
			Capsule = character.GetComponent<Capsule>();
			CharacterSignalProxy = character.GetComponent<CharacterSignalProxy>();
		}
	}
}
