/*
 * Base of the scripts that live once: Instance is the one alive, InstanceIfAny the same or null.
 * A second one that wakes while the first lives destroys its own object without running
 * AwakeSingleton, so that the first one and its state stay.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
	static T mInstance;

	public static T Instance
	{
		get
		{
			return mInstance;
		}
	}

	public static T InstanceIfAny
	{
		get
		{
			return mInstance == null ? null : mInstance;
		}
	}

	void Awake()
	{
		if ( mInstance != null && mInstance != this )
		{
			Destroy( gameObject );
			return;
		}
		mInstance = (T)this;
		AwakeSingleton();
	}

	public virtual void AwakeSingleton()
	{
	}
}
