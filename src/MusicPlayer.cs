/*
 * Keeps the beat number last passed to SetBrainBeat; callers can read it but cannot set it
 * directly.
 */
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
	public int BrainBeat { get; private set; }

	public void SetBrainBeat(int beat)
	{
		BrainBeat = beat;
	}

	public enum IngameTrack
	{
		Track1,
		Track2,
		Track3
	}
}
