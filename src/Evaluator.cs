/*
 * Scores the current plan. ComputeOverallMood blends the active characters' moods into a weighted
 * average, unless one with a veto mindset is Vetoed. ComputeCostAndDelay adds character modifiers,
 * track length and bridge counts to fixed base values. UpdateEvaluation runs both, and Start
 * schedules it for the next two frames. OnGUI draws cost, delay, ride time and satisfaction, each
 * with its change since the snapshot taken by MemorizeValuesForDifferenceDisplay, and tints the
 * mood smiley from a gradient texture.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;

public class Evaluator : Singleton<Evaluator> 
{
    #region Time and cost
    #region Time
    const int MAX_DELAY = 120;
    int miDelay;
    #endregion
    #region Cost
    const int DEFAULT_COST = 3;
    const float LENGTH_COST_FACTOR = 1.0f;
    const int BRIDGE_COST = 5;
    const int BRIDGE_DELAY = 2;
    const int ROAD_BRIDGE_COST = 3;
    const int ROAD_BRIDGE_DELAY = 1;
    const int DEFAULT_DELAY = 12;
    const float LENGTH_DELAY_FACTOR = 5.0f;
    int miCost;
    #endregion

    [SerializeField] public Texture2D mtexCalendar;
    [SerializeField] public Texture2D mtexMoneyBag;
    [SerializeField] public Texture2D mtexStopwatch;

    const int MONEY_SMALL_BAG_OFFSET = 10;
    const int MONEY_BIG_BAG_OFFSET = 30;

    float mfRideTime;
    const int STOPWATCH_BIG_OFFSET = 30;
    const int STOPWATCH_SMALL_OFFSET = 15;
    const float TIME_PER_STOPWATCH = 10f;
    #endregion

    public Texture2D[] maBigSmileyFacesByMood;
    public Texture2D maBigSmileyBase;
    public Texture2D maBigSmileyGradient;
    public Texture2D mTextureVeto;
    public Mood mCurrentOverallMood;
    public float mfCurrentOverallMoodAsFloat;
    public float mfCurrentOverallMoodAsFloat01;
    public bool mbVetoed;
    private Rect mSmileyRect;
    /// <summary>
    /// Indexed by the integer value of a character's influence. An influence with index 3 has
    /// weight 0, so it adds nothing to the score or to the total weight.
    /// </summary>
    float[] maInfluenceWeight = { 8, 3, 1, 0 };

    /// <summary>
    /// Counts how many times each key was passed to AddSin; keys never added read as 0.
    /// </summary>
    Dictionary<string, int> mDictionarySins;

    /// <summary>
    /// Sets the base cost and delay and a Meh mood, so the values are defined before the first
    /// evaluation.
    /// </summary>
    public override void AwakeSingleton()
    {
        miDelay = DEFAULT_DELAY;
        miCost = DEFAULT_COST;
        mCurrentOverallMood = Mood.Meh;
        mDictionarySins = new Dictionary<string, int>();
    }

    public void Start()
    {
        StartCoroutine(CoroutineWaitAndUpdate());
    }

    /// <summary>
    /// Evaluates once on each of the two frames after Start, not during Start itself.
    /// </summary>
    IEnumerator CoroutineWaitAndUpdate()
    {
        yield return null;
        UpdateEvaluation();
        yield return null;
        UpdateEvaluation();
    }

    #region Time and Cost
    public float RideTime { get { return mfRideTime; } set { mfRideTime = value; } }

    public int Cost { get { return miCost; } }

    public int Delay { get { return miDelay; } }

    public void AddSin(string strKey)
    {
        if (mDictionarySins.ContainsKey(strKey)) mDictionarySins[strKey] += 1;
        else mDictionarySins[strKey] = 1;
    }

    public void ClearSins()
    {
        mDictionarySins = new Dictionary<string, int>();
    }

    public int GetSinMultiplicity(string strKey)
    {
        if (mDictionarySins.ContainsKey(strKey)) return mDictionarySins[strKey];
        else return 0;
    }
    #endregion

    public void UpdateEvaluation()
    {
        ComputeOverallMood();
        ComputeCostAndDelay();
    }

    /// <summary>
    /// A value of -1 means no snapshot has been taken yet, and OnGUI then shows no change for cost,
    /// delay or ride time.
    /// </summary>
    public float mfOldOverallMoodAsFloat01 = -1;
    public int miOldCost = -1;
    public int miOldDelay = -1;
    public float mfOldRideTime = -1f;

    public void MemorizeValuesForDifferenceDisplay()
    {
        mfOldOverallMoodAsFloat01 = mfCurrentOverallMoodAsFloat01;
        miOldCost = miCost;
        miOldDelay = miDelay;
        mfOldRideTime = mfRideTime;
    }

    void ComputeOverallMood()
    {
        float fOverallScore = 0;
        mbVetoed = false;
        float fTotalWeight = 0.0f;

        // Inactive characters are skipped. The first active character that is Vetoed and has a
        // veto mindset ends the loop, and the partial score is discarded.
        foreach (Character c in Character.GetAllCharacters())
        {
            if (c.Active == false)
                continue;

            if (c.Mood == Mood.Vetoed && c.Mindset.mbVeto)
            {
                mbVetoed = true;
                break;
            }

            // Indifferent characters add neither mood nor weight.
            if (c.Mood == Mood.Indifferent) continue;

            float fCoeff = maInfluenceWeight[(int)c.Mindset.mInfluence];
            fOverallScore += (int)c.Mood * fCoeff;
            fTotalWeight += fCoeff;
        }

        // A veto forces the lowest values and Angry, whatever the other moods are.
        if (mbVetoed)
        {
            mfCurrentOverallMoodAsFloat = 0.0f;
            mfCurrentOverallMoodAsFloat01 = 0.0f;
            mCurrentOverallMood = Mood.Angry;
        }
        else if (fTotalWeight > 0)
        {
            // Example: moods with integer values 4 and 1 and weights 8 and 3 give (32 + 3) / 11 ≈
            // 3.18. That is about 0.80 on the 0..1 scale, and rounding then clamping to 0..5 gives
            // the Mood with value 3.
            fOverallScore /= fTotalWeight;

            mfCurrentOverallMoodAsFloat = fOverallScore;
            mfCurrentOverallMoodAsFloat01 = fOverallScore / 4.0f;
            mCurrentOverallMood = (Mood)Mathf.Clamp(Mathf.RoundToInt(fOverallScore), 0, 5);
        }
        else
        {
            // With no weighted opinion the result is neutral: a score of 2, half way on the 0..1
            // scale, and Meh.
            mfCurrentOverallMoodAsFloat = 2.0f;
            mfCurrentOverallMoodAsFloat01 = 0.5f;
            mCurrentOverallMood = Mood.Meh;
        }
    }

    void ComputeCostAndDelay()
    {
        miDelay = DEFAULT_DELAY;
        miCost = DEFAULT_COST;

        // Modifiers are summed over every character, inactive ones included, unlike in the mood
        // calculation.
        foreach (Character c in Character.GetAllCharacters())
        {
            miDelay += c.DelayModifier;
            miCost += c.CostModifier;
        }

        // Example: a total length of 20 with a length scale of 0.5 adds 10 to cost and 50 to
        // delay. Two river bridges and one road bridge add 13 to cost and 5 to delay.
        miCost += Mathf.RoundToInt(LENGTH_COST_FACTOR * Singleton<Railroad>.Instance.TotalLength * Singleton<Railroad>.Instance.mfMissionFactor_LengthScale);
        miCost += (Singleton<Railroad>.Instance.NumberOfRiverBridges * BRIDGE_COST + Singleton<Railroad>.Instance.NumberOfRoadBridges * ROAD_BRIDGE_COST);
        miDelay += Mathf.RoundToInt(LENGTH_DELAY_FACTOR * Singleton<Railroad>.Instance.TotalLength * Singleton<Railroad>.Instance.mfMissionFactor_LengthScale);
        miDelay += (Singleton<Railroad>.Instance.NumberOfRiverBridges * BRIDGE_DELAY + Singleton<Railroad>.Instance.NumberOfRoadBridges * ROAD_BRIDGE_DELAY);
    }

    public void OnGUI()
    {
        // While the stats display is switched off nothing is drawn, not even the smiley.
        if (!Singleton<InputControl>.Instance.ShallIDisplayStats)
        {
            return;
        }
        
        GUI.skin = Singleton<IngameInterface>.Instance.mSkin;
        GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
        
        {
            GUILayout.BeginHorizontal();
            
            {
                // textes
                GUILayout.BeginHorizontal(GUI.skin.FindStyle("ScreenTextBackground"));
                GUILayout.Label(string.Empty, GUILayout.Width(maBigSmileyBase.width), GUILayout.Height(maBigSmileyBase.height));
                // The empty label reserves space for the smiley. Its rect is only meaningful on
                // Repaint, so it is stored then and used by DisplayMood after the layout area
                // closes.
                if (Event.current.type == EventType.Repaint)
                    mSmileyRect = GUILayoutUtility.GetLastRect();
                GUILayout.Space(20);
                
                {  
                    GUILayout.BeginVertical();
                    
                    {
                        GUILayout.BeginHorizontal();
                        GUILayout.Label(Localized.Text("#game.evaluator1","blue") + miCost, GUI.skin.FindStyle("ScreenText"));
                        GUILayout.Label(mIconCost, GUI.skin.FindStyle("ScreenTextIcon"));
                        // For cost and delay a rise is shown in red and a fall in green. GUI.color
                        // is set back to white after each label so the tint does not carry over to
                        // later controls.
                        if (miOldCost != -1)
                        {
                            if (miOldCost == miCost)
                            {
                                GUI.color = Color.grey;
                                GUILayout.Label(" (±0)", GUI.skin.FindStyle("ScreenText"));
                                GUI.color = Color.white;
                            }
                            else if (miOldCost < miCost)
                            {
                                GUI.color = Color.red;
                                GUILayout.Label(" (+" + (miCost - miOldCost) + ")", GUI.skin.FindStyle("ScreenText"));
                                GUI.color = Color.white;
                            }
                            else
                            {
                                GUI.color = Color.green;
                                GUILayout.Label(" (-" + (miOldCost - miCost) + ")", GUI.skin.FindStyle("ScreenText"));
                                GUI.color = Color.white;
                            }
                        }
                        GUILayout.EndHorizontal();
                        
                        GUILayout.BeginHorizontal();
                        GUILayout.Label(Localized.Text("#game.evaluator2","blue") + miDelay, GUI.skin.FindStyle("ScreenText"));
                        GUILayout.Label(mIconMonths, GUI.skin.FindStyle("ScreenTextIcon"));
                        if (miOldDelay != -1)
                        {
                            if (miOldDelay == miDelay)
                            {
                                GUI.color = Color.grey;
                                GUILayout.Label(" (±0)", GUI.skin.FindStyle("ScreenText"));
                                GUI.color = Color.white;
                            }
                            else if (miOldDelay < miDelay)
                            {
                                GUI.color = Color.red;
                                GUILayout.Label(" (+" + (miDelay - miOldDelay) + ")", GUI.skin.FindStyle("ScreenText"));
                                GUI.color = Color.white;
                            }
                            else
                            {
                                GUI.color = Color.green;
                                GUILayout.Label(" (-" + (miOldDelay - miDelay) + ")", GUI.skin.FindStyle("ScreenText"));
                                GUI.color = Color.white;
                            }
                        }
                        GUILayout.EndHorizontal();
                        
                        GUILayout.BeginHorizontal();
                        // Ride time is shown as minutes and seconds; for example, 135.7 gives
                        // 2:15.
                        int iMinutes = Mathf.FloorToInt(mfRideTime) / 60;
                        int iSeconds = Mathf.FloorToInt(mfRideTime) % 60;
                        GUILayout.Label(Localized.Text("#game.evaluator3", "blue") + iMinutes + ":" + iSeconds.ToString("D2"), GUI.skin.FindStyle("ScreenText"));
                        if (mfOldRideTime != -1)
                        {
                            // The change compares the whole-number parts of RideTime directly, not
                            // the minute part computed above.
                            int iRideTimeAfter = Mathf.FloorToInt(mfRideTime);
                            int iRideTimeBefore = Mathf.FloorToInt(mfOldRideTime);
                            
                            if (iRideTimeBefore == iRideTimeAfter)
                            {
                                GUI.color = Color.grey;
                                GUILayout.Label(" (± 0 min)", GUI.skin.FindStyle("ScreenText"));
                                GUI.color = Color.white;
                            }
                            else if (iRideTimeBefore < iRideTimeAfter)
                            {
                                GUI.color = Color.red;
                                GUILayout.Label(" (+" + (iRideTimeAfter -iRideTimeBefore) + ")", GUI.skin.FindStyle("ScreenText"));
                                GUI.color = Color.white;
                            }
                            else
                            {
                                GUI.color = Color.green;
                                GUILayout.Label(" (-" + (iRideTimeBefore - iRideTimeAfter) + ")", GUI.skin.FindStyle("ScreenText"));
                                GUI.color = Color.white;
                            }
                        }
                        GUILayout.EndHorizontal();
                        
                    }
                    
                    GUILayout.EndVertical();
                    
                }
                
                GUILayout.EndHorizontal();
                GUILayout.FlexibleSpace();
            }

            GUILayout.EndHorizontal();
            
            GUILayout.BeginHorizontal();
            // The satisfaction line uses the gradient colour. Here a rise shows green and a fall
            // red, the reverse of cost and delay.
            GUI.color = CurrentSatisfactionColor;
            GUILayout.Label(Localized.Text("#game.evaluator4", "blue") + AsPercentage(mfCurrentOverallMoodAsFloat01) + "%", GUI.skin.FindStyle("ScreenText"));
            // The change appears only when the remembered value is above zero, so both the -1
            // marker and a remembered 0 hide it.
            if(mfOldOverallMoodAsFloat01 > 0)
            {
                if(mfOldOverallMoodAsFloat01 == mfCurrentOverallMoodAsFloat01)
                {
                    GUI.color = Color.grey;
                    GUILayout.Label(" (±0 points)", GUI.skin.FindStyle("ScreenText"));
                }
                else if(mfOldOverallMoodAsFloat01 <= mfCurrentOverallMoodAsFloat01)
                {
                    GUI.color = Color.green;
                    GUILayout.Label(" (+"+ AsPercentage(mfCurrentOverallMoodAsFloat01 - mfOldOverallMoodAsFloat01) +" points)", GUI.skin.FindStyle("ScreenText"));
                }
                else
                {
                    GUI.color = Color.red;
                    GUILayout.Label(" (-" + AsPercentage(mfOldOverallMoodAsFloat01 - mfCurrentOverallMoodAsFloat01) + " points)", GUI.skin.FindStyle("ScreenText"));
                }
            }
            GUI.color = Color.white;
            GUILayout.EndHorizontal();
            GUILayout.FlexibleSpace();
        }
        
        GUILayout.EndArea();
        
        // Drawn after EndArea so the textures overlay the layout, using the rect stored on the
        // last Repaint.
        DisplayMood(mSmileyRect);
    }

    string AsPercentage(float fValue01)
    {
        // Two decimals with the French culture's comma separator, so 0.795 becomes "79,50".
        return (100 * fValue01).ToString("F2",new CultureInfo("fr-FR"));
    }

    private void DisplayMood(Rect targetRect)
    {
        GUI.color = CurrentSatisfactionColor;
        GUI.DrawTexture(targetRect, maBigSmileyBase);
        GUI.color = Color.white;
        // The face is chosen by the integer value of the overall mood, so the array needs an entry
        // for every value the mood can take.
        Texture2D smiley = maBigSmileyFacesByMood[(int)mCurrentOverallMood];
        GUI.DrawTexture(targetRect, smiley);
        if (mbVetoed)
        {
            // The veto badge starts at the smiley's left edge and is placed so that half its
            // height hangs below the smiley's bottom edge.
            Rect vetoRect = new Rect(targetRect.x, targetRect.yMax - mTextureVeto.height / 2, mTextureVeto.width, mTextureVeto.height);
            GUI.DrawTexture(vetoRect, mTextureVeto);
        }
    }

    Color CurrentSatisfactionColor
    {
        get
        {
            // Samples row 0 of the gradient at x = round((width - 1) × mood01); for example, a width
            // of 256 and a mood of 1 read the last pixel, 255.
            return maBigSmileyGradient.GetPixel(Mathf.RoundToInt((maBigSmileyGradient.width - 1) * mfCurrentOverallMoodAsFloat01), 0);
        }
    }

    public Texture2D mIconYears;
    public Texture2D mIconMonths;
    public Texture2D mIconCost;
}
