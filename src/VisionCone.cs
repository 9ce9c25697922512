/*
 * Spreads RayCount ray angles evenly over a cone of Angle degrees centred on DeviationAngle. It
 * aims the cone by turning a target position into a clamped deviation.
 */
using System;
using UnityEngine;

public class VisionCone : MonoBehaviour
{
	public int RayCount;
	public float Angle;
	public float Distance;
	public float DeviationAngle;

	public float[] RayAngles { get; private set; }
	public Vector3 Direction { get; private set; }

	public void UpdateAngles(bool resetDirection)
	{
		if (resetDirection)
		{
			ResetDirection();
		}
		RayAngles = new float[RayCount];
		for (int i = 0; i < RayCount; i++)
		{
			// Angle 90, deviation 0 and 3 rays give -45, 0 and 45. A single ray lies on
			// DeviationAngle itself.
			RayAngles[i] = DeviationAngle - Angle / 2 + (RayCount > 1 ? Angle * i / (RayCount - 1) : Angle / 2);
		}
	}

	public void ResetDirection()
	{
		Direction = transform.right;
	}

	public void ResetDeviatonAngle()
	{
		DeviationAngle = 0f;
		UpdateAngles(false);
	}

	public float GetAngle(Vector3 position, Utils.Range range, bool setDeviation)
	{
		var offset = position - transform.position;
		// Taking the absolute value of x mirrors targets behind onto the front, so the angle is an
		// elevation between -90 and 90 before clamping.
		var angle = Mathf.Clamp((float)(Math.Atan2(offset.y, Math.Abs(offset.x)) * 180 / Math.PI), range.MinValue, range.MaxValue);
		if (setDeviation)
		{
			DeviationAngle = angle;
			UpdateAngles(false);
		}
		return angle;
	}

	public float LookAt(Vector3 position, Utils.Range range)
	{
		return GetAngle(position, range, true);
	}
}
