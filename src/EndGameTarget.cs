/*
 * Records that KillTarget was called; nothing here clears Killed again.
 */
using UnityEngine;

public class EndGameTarget : MonoBehaviour
{
	public bool Killed { get; private set; }

	public void KillTarget()
	{
		Killed = true;
	}
}
