using UnityEngine;

/// <summary>
/// The version that the legal information and the credits show in place of "#version".
/// </summary>
public class Version : Singleton<Version>
{
	public string mstrVersion;
}
