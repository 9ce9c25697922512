/*
 * Lists the ambient tracks as an enum, and the component declares no other members.
 */
using UnityEngine;

public class AmbiantSoundPlayer : MonoBehaviour
{
	public enum IngameTrack
	{
		Ambiance1,
		Ambiance2,
		Ambiance3
	}
}
