/*
 * SetActive only toggles this component's enabled flag, not its GameObject.
 */
using UnityEngine;

public class Stopper : MonoBehaviour
{
	public void SetActive(bool active)
	{
		enabled = active;
	}
}
