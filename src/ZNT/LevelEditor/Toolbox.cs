/*
 * Tracks the current tool, None or Brush; Instance returns the ComponentSingleton of this type.
 */
using UnityEngine;

namespace ZNT.LevelEditor
{
	public class Toolbox : MonoBehaviour
	{
		public ToolType CurrentToolType;

		public static Toolbox Instance => ComponentSingleton<Toolbox>.Instance;

		public enum ToolType
		{
			None,
			Brush
		}
	}
}
