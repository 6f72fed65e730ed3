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
	
	public bool Allows( Character bob )
	{
		return ((int)mCharacterTypeMask & (int)bob.mCharacterType) != 0;
	}
}
