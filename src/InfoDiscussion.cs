/*
 * Loads a dialogue graph and, from its "Info Discussion" panel, reads the start question text and
 * the start situation panel; these stay null until Initialize runs. CurrentSituation is a plain
 * field that callers can move freely, with no notifications.
 */
using UnityEngine;

public class InfoDiscussion : Spaghetti.SpaghettiMachine
{
    public TextAsset mSpaghettiGraph;

    Spaghetti.Panel mCurrentSituation;
    string mstrStartQuestion;
    Spaghetti.Panel mStartSituation;

    public string StartQuestion { get { return mstrStartQuestion; } }
    public Spaghetti.Panel CurrentSituation { get { return mCurrentSituation; } set { mCurrentSituation = value; } }
    public Spaghetti.Panel StartSituation { get { return mStartSituation; } }

    public void Initialize()
    {
        LoadFromTextAsset(mSpaghettiGraph);
        Spaghetti.Panel startingPanel = FindPanelByType("Info Discussion");

        mstrStartQuestion = startingPanel.FindSlot("Start question").GetDataString();
        mStartSituation = startingPanel.FindSlot("Start situation").GetConnectedPanel();
    }
}
