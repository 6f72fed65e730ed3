/*
 * Holds one character's position in a branching dialogue graph: Initialize loads the graph, picks
 * a start panel, and sets the current situation and solution panels. Setting the solution caches
 * its mood modifier, delay, cost and localized text, and ApplyPayment caches a side payment the
 * same way; the properties at the end add the two together. Changes made through the setters are
 * reported to the owning Character, which can copy them onto sibling discussions through
 * SynchronizeDiscussion. While that copying runs, a flag stops the changes from being reported
 * again.
 */
using UnityEngine;

public class Discussion : Spaghetti.SpaghettiMachine
{
    public string mstrDiscussionID = string.Empty;
    public TextAsset mSpaghettiGraph;

    public string mstrShortVersion = string.Empty;
    Spaghetti.Panel mCurrentSituation;
    Spaghetti.Panel mCurrentSolution;

    int miSolutionMoodModifier;
    int miSolutionPayment;
    [HideInInspector] public int miPaymentMoodModifier;
    [HideInInspector] public int miSidePayment;
    [HideInInspector] public int miDelay;

    [HideInInspector] public string mstrTextSolution = string.Empty;
    [HideInInspector] public string mstrTextPayment = string.Empty;

    Character mCharacter;
    [HideInInspector] public Discussion mMyPrefab;
    /// <summary>
    /// True only while SynchronizeDiscussion assigns panels, so copied changes are not reported
    /// back to the Character and sent out again.
    /// </summary>
    bool mbAvoidInfiniteRecursionFlag;

    public void Initialize(Character character)
    {
        LoadFromTextAsset(mSpaghettiGraph);
        Spaghetti.Panel startingPanel = FindPanelByType("Start");

        // With an empty ID the graph's "Start" panel is used. Otherwise the first slot linked to
        // its "Discussions" slot whose data string equals the ID supplies the starting panel, and
        // with no match the "Start" panel is kept.
        if (mstrDiscussionID != string.Empty)
        {
            Spaghetti.Slot[] discussionSlots = startingPanel.FindSlot("Discussions").GetConnectedSlots();

            foreach (Spaghetti.Slot s in discussionSlots)
            {
                if (s.GetDataString() == mstrDiscussionID)
                {
                    startingPanel = s.GetPanel();
                    break;
                }
            }
        }

        CurrentSituation = startingPanel.FindSlot("Start situation").GetConnectedPanel();
        CurrentSolution = startingPanel.FindSlot("Start solution").GetConnectedPanel();
        // Assigned after the two setters above, so on a first call they run without notifying any
        // Character.
        mCharacter = character;
    }

    public Spaghetti.Panel CurrentSituation
    {
        get { return mCurrentSituation; }

        set
        {
            mCurrentSituation = value;

            if (mCharacter != null && mbAvoidInfiniteRecursionFlag == false)
            {
                mCharacter.SynchronizeWithSiblings(this);
            }
        }
    }

    public Spaghetti.Panel CurrentSolution
    {
        get { return mCurrentSolution; }

        set
        {
            mCurrentSolution = value;

            // A null solution zeroes the cached values, so the totals then come from the side
            // payment alone and Delay is 0.
            if (mCurrentSolution != null)
            {
                miSolutionMoodModifier = mCurrentSolution.FindSlot("Mood modifier").GetDataInt();
                miDelay = mCurrentSolution.FindSlot("Delay").GetDataInt();
                miSolutionPayment = mCurrentSolution.FindSlot("Cost").GetDataInt();
                mstrTextSolution = Localized.Text(mCurrentSolution.FindSlot("Text").GetDataString(), "blue");
            }
            else
            {
                miSolutionMoodModifier = 0;
                miDelay = 0;
                miSolutionPayment = 0;
                mstrTextSolution = string.Empty;
            }

            if (mCharacter != null && mbAvoidInfiniteRecursionFlag == false)
            {
                mCharacter.OnSolutionSelected(mCurrentSolution, this);
                mCharacter.SynchronizeWithSiblings(this);
            }
        }
    }

    public void SynchronizeDiscussion(Discussion mastersDiscussion)
    {
        Spaghetti.Panel[] mastersPanels = mastersDiscussion.GetPanels();
        Spaghetti.Panel[] myPanels = GetPanels();

        // No panel matches a null solution, so it is copied as it is
        if (mastersDiscussion.CurrentSolution == null)
        {
            mbAvoidInfiniteRecursionFlag = true;
            CurrentSolution = null;
            mbAvoidInfiniteRecursionFlag = false;
        }

        // Panels are matched by index, which relies on both machines having loaded the same graph
        // so that panel i is the same node in each. The loop stops at the shorter array.
        for (int i = 0; i < mastersPanels.Length && i < myPanels.Length; ++i)
        {
            if (mastersPanels[i] == mastersDiscussion.CurrentSolution)
            {
                mbAvoidInfiniteRecursionFlag = true;
                CurrentSolution = myPanels[i];
                mbAvoidInfiniteRecursionFlag = false;
            }
            else if (mastersPanels[i] == mastersDiscussion.CurrentSituation)
            {
                mbAvoidInfiniteRecursionFlag = true;
                CurrentSituation = myPanels[i];
                mbAvoidInfiniteRecursionFlag = false;
            }
        }
    }

    /// <summary>
    /// Replaces any earlier side payment; the side payment is kept when the solution changes.
    /// </summary>
    public void ApplyPayment(Spaghetti.Panel paymentPanel)
    {
        miSidePayment = paymentPanel.FindSlot("Cost").GetDataInt();
        miPaymentMoodModifier = paymentPanel.FindSlot("Mood modifier").GetDataInt();
        mstrTextPayment = Localized.Text(paymentPanel.FindSlot("Text").GetDataString(), "blue");
    }

    /// <summary>
    /// Example: a solution modifier of 2 with a payment modifier of -1 gives 1.
    /// </summary>
    public int MoodModifier { get { return miSolutionMoodModifier + miPaymentMoodModifier; } }

    public int TotalPayment { get { return miSolutionPayment + miSidePayment; } }

    public int SolutionPayment { get { return miSolutionPayment; } }

    public int SidePayment { get { return miSidePayment; } }

    public int Delay { get { return miDelay; } }
}
