/*
 * Checklists and checkpoints compare the Evaluator's cost, delay, ride time and sins, the scandal
 * count and the railroad's warnings against difficulty-dependent limits. A Character's
 * UpdateHappyness updates them and forces anger when one fails.
 */
using UnityEngine;

/// <summary>
/// CheckList of CheckPoints
/// </summary>
public class CheckList : MonoBehaviour {
	public CheckPoint[] maCheckpoints;
	public string mstrHeader;
	public string mstrFooterWin;
	public string mstrFooterLoose;
	public bool mbValid;

	public bool Valid {
		get {
			return mbValid;
		}
	}

	public void UpdateValidity() {
		mbValid = true;
		// Every checkpoint is updated even after one fails, and an empty list is valid.
		foreach ( CheckPoint cp in maCheckpoints ) {
			cp.UpdateValidity();
			if ( !cp.Valid )
				mbValid = false;
		}
	}
}

/// <summary>
/// CheckPoint used by a Character. A checklist consists
/// of an arbitrary number of checkpoints.
/// </summary>
public class CheckPoint : MonoBehaviour {
	public string mstrText;
	public MoodCriterium mMoodCriterium;
	public string[] maSins;
	public int miMaxValue;
	public int[] maMaxValueByDifficulty;
	public bool mbValid;
	
	public string LocalizedText {
		get {
			// %n in the localized text is replaced by the current limit.
			return Localized.Text(mstrText, "blue").Replace("%n", string.Empty+MaxValue);
		}
	}
	
	public string LocalizedTextShort {
		get {
			return Localized.Text(mstrText+".short", "blue").Replace("%n", string.Empty+MaxValue);
		}
	}
	
	public int MaxValue {
		get {
			// One limit per difficulty level, indexed by MissionManager.Difficulty.
			return maMaxValueByDifficulty[ MissionManager.Difficulty ];
		}
	}
	
	public bool Valid {		
		get {
			return mbValid;
		}
		set {
			mbValid = value;
		}
	}

	public void UpdateValidity() {
		Valid = true;
		// Criteria without a case here, such as TrackDistance, leave the checkpoint valid.
		switch ( mMoodCriterium ) {
			case MoodCriterium.Cost:
				Valid = Evaluator.Instance.Cost <= MaxValue;
				break;
			case MoodCriterium.Delay:
				Valid = Evaluator.Instance.Delay <= MaxValue;
				break;
			case MoodCriterium.RideTime:
				Valid = Evaluator.Instance.RideTime <= MaxValue;
				break;
			case MoodCriterium.Scandals:
				Valid = Character.Scandals <= MaxValue;
				break;
			case MoodCriterium.Sins:
				foreach ( string sin in maSins ) {
					// Fails as soon as any listed sin occurs more often than the limit.
					if ( Evaluator.Instance.GetSinMultiplicity(sin) > MaxValue ) {
						Valid = false;
						break;
					}
				} 
				break;
			case MoodCriterium.Warnings:
				Valid = Railroad.Instance.Warnings <= MaxValue;
				break;
		}
	}
}
