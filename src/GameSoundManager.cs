/*
 * Stores the latest alert value passed in and does nothing else with it.
 */
using UnityEngine;

public class GameSoundManager : MonoBehaviour
{
	public float Alert { get; private set; }

	public void UpdateAlert(float alert)
	{
		Alert = alert;
	}
}
