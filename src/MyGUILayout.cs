using UnityEngine;

public static class MyGUILayout
{
	/// <summary>
	/// Opens an area over the whole screen; callers close it with GUILayout.EndArea().
	/// </summary>
	public static void BeginAreaScreen()
	{
		GUILayout.BeginArea( new Rect( 0, 0, Screen.width, Screen.height ) );
	}

	/// <summary>
	/// What lies between BeginCenter and EndCenter is stacked and centred both ways.
	/// </summary>
	public static void BeginCenter()
	{
		GUILayout.BeginVertical();
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginVertical();
	}

	public static void EndCenter()
	{
		GUILayout.EndVertical();
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.EndVertical();
	}
}
