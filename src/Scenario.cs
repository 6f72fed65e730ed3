using UnityEngine;

/// <summary>
/// A scenario's missions and settings; MissionManager plays a copy of it. The time limit is in
/// minutes, 0 for none. In the magic words, maps codes 0 and 1 stand for one-mission scenarios, 2
/// and 3 for two-mission ones.
/// </summary>
public class Scenario : MonoBehaviour
{
	public Mission[] maMissions;
	public string mstrDescription;
	public Texture2D mImage;
	public string mstrPredefinedMagicalWord;
	public int miTimeLimit;
	public int miVocabulary;
	public int miDifficulty;
	public int miMapsCode;
}
