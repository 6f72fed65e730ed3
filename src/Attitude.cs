/*
 * Holds one mood and opposition value and links them to a Discussion. Initialize reuses an
 * instance from the shared list that was made from the same prefab; otherwise it instantiates one
 * under the mindset and adds it to the list so later attitudes can reuse it.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Attitude
{
	public Mood mMood;
	public int miOppositionValue;
	
	public Attitude()
	{
	}
	
	/// <summary>
	/// Steps the mood up one enum value; past Happy it wraps back to Indifferent.
	/// </summary>
	public void IncrementMood()
	{
		int i = ((int)mMood) + 1;
		if (i > (int)Mood.Happy)
		{
			i = (int)Mood.Indifferent;
		}
		mMood = (Mood)i;
	}
	
	public void DecrementMood()
	{
		int i = ((int)mMood) - 1;
		if (i < (int)Mood.Indifferent)
		{
			i = (int)Mood.Happy;
		}
		mMood = (Mood)i;
	}
	
	public Discussion mDiscussionPrefab;
	
	private Discussion mDiscussion;
	
	public Discussion Discussion
	{
		get
		{
			return mDiscussion;
		}
	}
	
	public void Initialize( Mindset mindset, List<Discussion> lDiscussionInstances, 
							Character character)
	{
		foreach (Discussion di in lDiscussionInstances)
		{
			if (di.mMyPrefab == mDiscussionPrefab)
			{
				mDiscussion = di;
				break;
			}
		}
		
		if (mDiscussion == null && mDiscussionPrefab != null)		
		{
			mDiscussion = GameObject.Instantiate( mDiscussionPrefab ) as Discussion;
			
			mDiscussion.transform.parent = mindset.transform;
			mDiscussion.mMyPrefab = mDiscussionPrefab;
			mDiscussion.Initialize( character );
			
			lDiscussionInstances.Add( mDiscussion );
		}
	}
}
