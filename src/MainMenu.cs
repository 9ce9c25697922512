/*
 * Gives access to the Canvas this menu object is required to carry.
 */
using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class MainMenu : MonoBehaviour
{
	public Canvas Canvas
	{
		get { return GetComponent<Canvas>(); }
	}
}
