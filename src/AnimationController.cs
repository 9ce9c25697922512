/*
 * The base for animation controllers, where Play only records the requested state name in State
 * for other code to read.
 */
using UnityEngine;

public class AnimationController : MonoBehaviour
{
	public string State { get; private set; }

	protected void Play(string state)
	{
		State = state;
	}
}
