/*
 * Drives a 2D body horizontally: Move sets state and speed, turns the object and writes the
 * horizontal velocity from a speed table while keeping vertical velocity. State tracks grounding:
 * Fall marks Falling, the next collision lands it back to Stand and reports the impact speed, and
 * moves are refused while airborne unless forced. Speed and direction changes are reported to the
 * CharacterBehaviour on the same object.
 */
using UnityEngine;

public enum MoveableState
{
	Stand,
	Moving,
	Climbing,
	Falling,
	Pushed,
	Stepping
}

public enum MoveSpeed
{
	None,
	Walk,
	Run,
	Sprint
}

public enum Orientation
{
	/// <summary>
	/// The values are direction signs multiplied into velocity, and Invert negates them.
	/// </summary>
	Left = -1,
	Right = 1
}

public static class OrientationExtensions
{
	public static Orientation Invert(this Orientation orientation)
	{
		return (Orientation)(-(int)orientation);
	}
}

public class Mover : MonoBehaviour
{
	public bool MoveOnStart;
	public bool OnMovingObject;
	[SerializeField]
	private float[] speeds = { 0f, 1f, 2.5f, 4f };
	private CharacterBehaviour behaviour;
	private Rigidbody2D body;

	public MoveableState State { get; set; }
	public MoveSpeed CurrentSpeed { get; private set; }
	public Orientation Orientation { get; private set; } = Orientation.Right;

	public bool IsGrounded
	{
		get { return State != MoveableState.Falling && State != MoveableState.Pushed; }
	}

	private void Awake()
	{
		behaviour = GetComponent<CharacterBehaviour>();
		body = GetComponent<Rigidbody2D>();
		// Starts from the scene's facing: a negative right x means facing left.
		Orientation = transform.right.x < 0 ? Orientation.Left : Orientation.Right;
	}

	private void Start()
	{
		if (MoveOnStart)
		{
			Move(behaviour.DefaultSpeed, false);
		}
	}

	public void Move(MoveSpeed speed, bool force)
	{
		Move(Orientation, speed, force);
	}

	public void Move(Orientation orientation, MoveSpeed speed, bool force)
	{
		// In the air a move only happens when forced.
		if (!IsGrounded && !force)
		{
			return;
		}
		var previous = CurrentSpeed;
		// None means Stand; any other speed means Moving.
		State = speed == MoveSpeed.None ? MoveableState.Stand : MoveableState.Moving;
		CurrentSpeed = speed;
		Turn(orientation);
		// Turn applies velocity only when the orientation changes, so this call covers the case
		// where it did not.
		ApplyVelocity();
		// Reported after velocity is set, and only when the speed actually differs.
		if (speed != previous)
		{
			behaviour.OnSpeedChange();
		}
	}

	public void MoveToward(Vector3 position, MoveSpeed speed)
	{
		Move(OrientationTo(position), speed, false);
	}

	public void MoveOpposite(Vector3 position, MoveSpeed speed)
	{
		Move(OrientationTo(position).Invert(), speed, false);
	}

	public void LookToward(Vector3 position)
	{
		Turn(OrientationTo(position));
	}

	public void InvertOrientation()
	{
		Turn(Orientation.Invert());
	}

	public MoveSpeed Stop(bool keepVelocity)
	{
		var speed = CurrentSpeed;
		if (!keepVelocity)
		{
			body.ResetVelocity();
		}
		if (speed != MoveSpeed.None)
		{
			CurrentSpeed = MoveSpeed.None;
			behaviour.OnSpeedChange();
		}
		// A falling or pushed mover keeps its state, so landing is still detected.
		if (IsGrounded)
		{
			State = MoveableState.Stand;
		}
		return speed;
	}

	public void Fall()
	{
		State = MoveableState.Falling;
		behaviour.OnFall();
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		// Only Falling ends on contact; collisions in other states are ignored.
		if (State == MoveableState.Falling)
		{
			State = MoveableState.Stand;
			behaviour.OnHitGround(System.Math.Abs(collision.relativeVelocity.y));
		}
	}

	public void CanStepOver()
	{
		State = MoveableState.Stepping;
	}

	private void Turn(Orientation orientation)
	{
		if (orientation != Orientation)
		{
			Orientation = orientation;
			// Left is a 180 degree turn around Y, mirroring the object.
			transform.localRotation = Quaternion.Euler(0f, orientation == Orientation.Left ? 180f : 0f, 0f);
			ApplyVelocity();
			behaviour.OnDirectionChange();
		}
	}

	private void ApplyVelocity()
	{
		// e.g. Left at Run gives -1 times 2.5, an x velocity of -2.5, with y kept.
		body.velocity = new Vector2((int)Orientation * speeds[(int)CurrentSpeed], body.velocity.y);
	}

	private Orientation OrientationTo(Vector3 position)
	{
		// An equal x counts as right.
		return position.x < transform.position.x ? Orientation.Left : Orientation.Right;
	}
}
