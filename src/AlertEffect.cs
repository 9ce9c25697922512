/*
 * Holds an alert's radius and the object that raised it, with no behaviour of its own.
 */
using UnityEngine;

public class AlertEffect : MonoBehaviour
{
	public float AlertRadius;
	public GameObject Alerter;
}
