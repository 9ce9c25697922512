/*
 * Relays 2D trigger enter and exit to the parent as SendMessage calls named by onEnter and onExit.
 * The argument is the object that entered or, for an alert effect, its Alerter.
 */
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
		var target = other.gameObject.GetComponent(out alert) ? alert.Alerter : other.gameObject;
		// Unity still delivers trigger callbacks to a disabled component, hence the enabled check
		// below. The parent must carry a CharacterBehaviour.
		var behaviour = transform.parent.GetComponent<CharacterBehaviour>();
		// the vision's layers let in only the character's enemies
		if (enabled && message != null && (this != behaviour.Vision || target.HasAnyTags(behaviour.EnemyTag)))
		{
			transform.parent.SendMessage(message, target);
		}
	}
}
