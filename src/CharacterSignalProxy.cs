/*
 * Holds three signal senders and relays scared, screamed and alerted events to their configured
 * receivers.
 */
using Framework.Events;
using UnityEngine;

public class CharacterSignalProxy : MonoBehaviour
{
	public SignalSender OnScared;
	public SignalSender OnScreamed;
	public SignalSender OnAlerted;

	public void SendScared()
	{
		OnScared.Send();
	}

	public void SendScreamed()
	{
		OnScreamed.Send();
	}

	public void SendAlerted()
	{
		OnAlerted.Send();
	}
}
