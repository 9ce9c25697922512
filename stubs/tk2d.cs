// Stand-in for 2D Toolkit (tk2d): its sprite component.
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
}
