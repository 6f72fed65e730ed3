/*
 * Shows the start menu's child widgets only while the mission manager is on the start screen; each
 * button either quits or switches that shared state.
 */
using UnityEngine;

public class CanvasMenu : MonoBehaviour
{
	void Toggle( bool state )
	{
		for( int i = 0; i < transform.childCount; ++i )
			transform.GetChild( i ).gameObject.SetActive( state );
	}

	void Update()
	{
		// Runs every frame, so the menu hides as soon as any code leaves the start screen and
		// reappears on return.
		Toggle( Singleton<MissionManager>.Instance.State == MissionManagerState.StartScreen );
	}

	public void ButtonQuit()
	{
		Application.Quit();
	}

	public void ButtonTeacher()
	{
		Singleton<MissionManager>.Instance.State = MissionManagerState.TeacherPassword;
	}

	public void ButtonStudent()
	{
		Singleton<MissionManager>.Instance.State = MissionManagerState.PupilMagicWord;
	}

	public void ButtonLegal()
	{
		Singleton<MissionManager>.Instance.State = MissionManagerState.LegalInfo;
	}

	public void ButtonCredits()
	{
		Singleton<MissionManager>.Instance.State = MissionManagerState.Credits;
	}
}
