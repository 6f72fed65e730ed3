/*
 * Builds the discussions a character has under one mindset. Initialize gives every attitude the
 * same fresh list, so attitudes that use the same discussion prefab end up sharing one instance
 * parented here, and it creates the info discussion once. SynchronizeDiscussion then passes
 * another discussion to the local one that has the same GameObject name.
 */
using System.Collections.Generic;
using UnityEngine;

public class Mindset : MonoBehaviour
{
	public string mstrShortJob;
	public string mstrLocalizationRoot = "#whoever";
	public MoodCriterium mMoodCriterium;
	public int miDefaultValue;
	public MoodUpdatePriority mMoodUpdatePriority;
	
	public int miValueStep = 1;
	
	public Influence mInfluence = Influence.Gamma;
	
	public bool mbCountsForScandals = true;
	
	public Attitude[] maAttitudesByDistance;
	
	private List<Discussion> mlDiscussionInstances;
	
	public InfoDiscussion mInfoDiscussionPrefab;
	
	private InfoDiscussion mInfoDiscussion;
	
	public InfoDiscussion InfoDiscussion
	{
		get
		{
			return mInfoDiscussion;
		}
	}
	
	/// <summary>
	/// Initialize the discussions of this mindset for the specified character.
	/// </summary>
	/// <param name='character'>
	/// Character.
	/// </param>
	public void Initialize(Character character)
	{
		mlDiscussionInstances = new List<Discussion>();
		foreach (Attitude at in maAttitudesByDistance)
		{
			at.Initialize( this, mlDiscussionInstances, character );
		}
		
		if (mInfoDiscussion == null && mInfoDiscussionPrefab != null)
		{
			mInfoDiscussion = GameObject.Instantiate( mInfoDiscussionPrefab ) as InfoDiscussion;
			mInfoDiscussion.transform.parent = this.transform;
			
			mInfoDiscussion.Initialize();
		}
	}
	
	public bool mbMindsetsAreLinked;
	
	public bool mbVeto;
	
	public CheckList mChecklist;
	
	public void SynchronizeDiscussion( Discussion mastersDiscussion )
	{
		// Needs Initialize to have run first, since the list is created only there; only the first
		// name match is synchronized.
		foreach (Discussion di in mlDiscussionInstances)
		{
			if (di.name == mastersDiscussion.name)
			{
				di.SynchronizeDiscussion(mastersDiscussion);
				break;
			}
		}
	}
}
