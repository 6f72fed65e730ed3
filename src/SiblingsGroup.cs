using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Characters that are one person shown at several places: they share the first one's name and
/// their discussion's state, and at most one of them is shown.
/// </summary>
public class SiblingsGroup : MonoBehaviour
{
	List<Character> mlSiblings = new List<Character>();
	Character mShownSibling;

	/// <summary>
	/// Returns an earlier sibling, whose name the new one takes, or null for the first.
	/// </summary>
	public Character RegisterSibling( Character sibling )
	{
		Character first = mlSiblings.Count > 0 ? mlSiblings[0] : null;
		mlSiblings.Add( sibling );
		return first;
	}

	/// <summary>
	/// Setting it shows that sibling and hides the others; null hides them all.
	/// </summary>
	public Character ShownSibling
	{
		get
		{
			return mShownSibling;
		}
		set
		{
			mShownSibling = value;
			foreach ( Character sibling in mlSiblings )
			{
				if ( sibling == value )
					sibling.Show();
				else
					sibling.Hide();
			}
		}
	}

	public void SynchronizeDiscussion( Character master, Discussion mastersDiscussion )
	{
		foreach ( Character sibling in mlSiblings )
		{
			if ( sibling != master )
				sibling.SynchronizeDiscussion( mastersDiscussion );
		}
	}
}
