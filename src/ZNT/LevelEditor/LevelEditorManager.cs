/*
 * An empty component, referenced through the LevelEditor field of LevelEditorUi.
 */
using UnityEngine;

namespace ZNT.LevelEditor
{
	public class LevelEditorManager : MonoBehaviour
	{
	}
}
