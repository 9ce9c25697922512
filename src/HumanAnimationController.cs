/*
 * Plays named animation states on a human through the inherited Play; SetActive toggles this
 * component itself.
 */
using UnityEngine;

public class HumanAnimationController : AnimationController
{
	public Animator EffectAnimator;

	public void SetActive(bool active)
	{
		enabled = active;
	}

	public void PlayTurn()
	{
		Play("Turn");
		// Turning also flips the Mover's orientation, which rotates the object and reapplies its
		// velocity.
		GetComponent<Mover>().InvertOrientation();
	}

	public void PlayAlertEnd()
	{
		Play("AlertEnd");
	}

	public void PlayAlertStand()
	{
		Play("AlertStand");
	}

	public void StartAim()
	{
		Play("StartAim");
	}

	public void Aim()
	{
		Play("Aim");
	}

	public void StopAim()
	{
		Play("StopAim");
	}

	public void OnScreamEnd()
	{
		Play("ScreamEnd");
	}

	public void ResetStepping()
	{
		Play("Idle");
	}

	public void PlayStopperBreak()
	{
		Play("StopperBreak");
	}
}
