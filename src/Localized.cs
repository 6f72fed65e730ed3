/*
 * Loads a tab-separated text table into one lookup per language column and turns keys into rich
 * text. It also keeps a list of subscriber objects that are sent OnLanguageChanged when
 * CurrentLanguage is set. Lookups pick the column by MissionManager.Vocabulary, not by
 * CurrentLanguage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Localized : Singleton<Localized>
{
	public TextAsset mTextTable;

	public override void AwakeSingleton()
	{
		mahDictionaries = new Hashtable[ maColumnsText.Length ];
		for ( int i = 0; i < mahDictionaries.Length; i++ )
		{
			mahDictionaries[i] = new Hashtable();
		}
		// Each line is split on tabs; column 3 holds the key, and only keys starting with # are
		// stored. A line too short for a text column is skipped for that column, and a repeated
		// key keeps the last line's text.
		string[] aLines = mTextTable.text.Trim( '\n' ).Split( '\n' );
		foreach ( string strLine in aLines )
		{
			string[] aWords = strLine.Split( '\t' );
			for ( int i = 0; i < mahDictionaries.Length; i++ )
			{
				if ( aWords.Length > maColumnsText[i] )
				{
					string strEntry = aWords[COLUMN_KEY].Trim();
					if ( strEntry.StartsWith( "#" ) )
					{
						string strText = aWords[maColumnsText[i]];
						mahDictionaries[i][strEntry] = strText;
					}
				}
			}
		}
		
		DontDestroyOnLoad( gameObject );
	}
	
	public static string Text( string strKey, string strHighlightColor = "blue" )
	{
		string strResult = string.Empty;
		strKey = strKey.Trim();
		// Keys without # are returned as literal text, which still passes through the markup
		// replacement below.
		if ( !strKey.StartsWith( "#" ) )
		{
			strResult = strKey;
		}
		else
		{
			if ( !Singleton<Localized>.Instance.mahDictionaries[MissionManager.Vocabulary].Contains( strKey ) )
			{
				Debug.LogWarning( "Localized entry not found for key [" + strKey + "]" );
				strResult = "<Entry not found: " + strKey + ">";
			}
			else
			{
				strResult = (string)Singleton<Localized>.Instance.mahDictionaries[MissionManager.Vocabulary][strKey];
			}
		}
		
		// <n> becomes a newline, and square brackets become bold coloured rich text: [Go] with
		// blue gives <b><color=blue>Go</color></b>.
		strResult = strResult.Replace("<n>", "\n").Replace( "[", "<b><color=" + strHighlightColor + ">" ).Replace( "]", "</color></b>" );
		return strResult;
	}

	private Hashtable[] mahDictionaries;
	
	private Language _currentLanguage;
	
	private int COLUMN_KEY = 3;
	private int[] maColumnsText = new int[] { 4, 5, 6 };
	
	// for notifying everyone on a language-change
	private List<GameObject> _subscribers = new List<GameObject>();
	
	public void Subscribe(MonoBehaviour subscriber)
	{
		_subscribers.Add(subscriber.gameObject);
	}
	
	public void Unsubscribe(MonoBehaviour subscriber)
	{
		_subscribers.Remove(subscriber.gameObject);
	}
	
	public void ChangeCurrentLanguage(int state)
	{
		CurrentLanguage = (Language)state;
	}
	
	public Language CurrentLanguage {
		get { return _currentLanguage; }
		set {
			_currentLanguage = value;
		
			// Active subscribers get the message. Null entries are removed and i is stepped back
			// so the next entry is not skipped, while inactive entries stay listed.
			for (int i = 0; i < _subscribers.Count; i++) {
				if (_subscribers[i] != null && _subscribers[i].activeInHierarchy) {
					_subscribers[i].SendMessage("OnLanguageChanged");
				}
				else if (_subscribers[i] == null || _subscribers[i].activeInHierarchy) {
					_subscribers.RemoveAt(i--);
				}	
			}
		}
	}
}
