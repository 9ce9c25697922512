/*
 * Abstract base for editor menus, exposing the LevelEditorManager held by the LevelEditorUi
 * singleton.
 */
using System.Xml.Serialization;
using C5;
using FullInspector;
using UnityEngine;

namespace ZNT.LevelEditor
{
	public abstract class EditorBaseMenu : BaseComponent
	{
		protected LevelEditorManager LevelEditor
		{
			get { return ComponentSingleton<LevelEditorUi>.Instance.LevelEditor; }
		}
	}
}
