using UnityEngine;

/// <summary>
/// Debug gizmos are drawn only in the editor.
/// </summary>
public static class ShelterGizmos
{
	public static bool DisplayGizmos()
	{
		return Application.isEditor;
	}
}
