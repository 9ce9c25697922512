/*
 * Level editor UI component holding its canvas group and editor manager; Instance returns the
 * ComponentSingleton of this type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZNT.LevelEditor
{
	public class LevelEditorUi : MonoBehaviour
	{
		public CanvasGroup group;
		public LevelEditorManager LevelEditor;

		public static LevelEditorUi Instance => ComponentSingleton<LevelEditorUi>.Instance;
	}
}
