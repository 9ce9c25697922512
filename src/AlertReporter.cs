/*
 * Drives the sound manager's alert level: 1 when an active reporter starts an alert, and 0 once no
 * reporter in the scene still reports one.
 */
using System.Linq;
using UnityEngine;

public class AlertReporter : MonoBehaviour
{
	public bool IsActive = true;

	public bool Reported { get; private set; }

	public void ReportAlertStart()
	{
		if (IsActive)
		{
			Reported = true;
			ComponentSingleton<GameSoundManager>.Instance.UpdateAlert(1f);
		}
	}

	public void ReportAlertEnd()
	{
		if (Reported)
		{
			// The flag is cleared before the search so this reporter does not count itself.
			Reported = false;
			if (!FindObjectsOfType<AlertReporter>().Any(reporter => reporter.Reported))
			{
				ComponentSingleton<GameSoundManager>.Instance.UpdateAlert(0f);
			}
		}
	}

	private void OnDespawned()
	{
		ReportAlertEnd();
	}
}
