/*
 * Marks a mission object that is kept across scene loads; Allows tests whether the character's
 * type shares a bit with the type mask.
 */
using UnityEngine;

public class Mission : MonoBehaviour
{
	public CharacterType mCharacterTypeMask;
	
	public string mstrName = "Regional";
	public string mstrLevel = "Level1";
	
	void Awake()
	{
		DontDestroyOnLoad( gameObject );
	}
	
	public bool Allows( Character character )
	{
		return ((int)mCharacterTypeMask & (int)character.mCharacterType) != 0;
	}
}
