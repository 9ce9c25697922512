using UnityEngine;

public class Trigger : MonoBehaviour
{
	[SerializeField]
	private string onEnter;
	[SerializeField]
	private string onExit;

	public void SetActive(bool active)
	{
		enabled = active;
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		HandOn(onEnter, other);
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		HandOn(onExit, other);
	}

	private void HandOn(string message, Collider2D other)
	{
		AlertEffect alert;
		if (enabled && message != null)
		{
			transform.parent.SendMessage(message, other.gameObject.GetComponent(out alert) ? alert.Alerter : other.gameObject);
		}
	}
}
