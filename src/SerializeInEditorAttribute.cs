/*
 * Attribute for classes and fields that carries a display name and two editor flags. Only
 * retrieveInPrefabMode can be set after construction, as a named argument.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
public class SerializeInEditorAttribute : Attribute
{
	public readonly string name;
	public readonly bool showInEditor;
	public readonly bool editable;
	public bool retrieveInPrefabMode;

	public SerializeInEditorAttribute(string name = null, bool showInEditor = true, bool editable = false)
	{
		this.name = name;
		this.showInEditor = showInEditor;
		this.editable = editable;
	}
}
