/*
 * Climbing can go forward only while this component is enabled and not Blocked.
 */
using UnityEngine;

public class Climber : MonoBehaviour
{
	public bool Blocked;

	public void Enable(bool enable)
	{
		enabled = enable;
	}

	public void ResetState()
	{
		Blocked = false;
	}

	public bool CanMoveForward()
	{
		return enabled && !Blocked;
	}
}
