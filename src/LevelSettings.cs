using UnityEngine;

public class LevelSettings : MonoBehaviour
{
	public bool AllowRiseFromTheDead = true;
}
