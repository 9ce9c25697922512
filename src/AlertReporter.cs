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
			Reported = false;
			ComponentSingleton<GameSoundManager>.Instance.UpdateAlert(0f);
		}
	}
}
