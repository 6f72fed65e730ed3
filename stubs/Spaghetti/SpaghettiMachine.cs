/*
 * Stand-in for the Spaghetti dialogue-graph library, which can't be had: a small working
 * replacement with only what the game calls. A graph is a list of panels, each with a type and
 * named slots; a slot holds a data string and links to slots of other panels, seen from both ends.
 *
 * The graph file, one statement a line ('#' at the start of a line makes a comment; a key such
 * as "#intro.text" after '=' is data):
 *
 *   panel <id>: <type>                     starts a panel; the type may hold spaces
 *   <slot name> = <data> -> <target>, ...  a slot of the current panel; "= data" and "-> ..." are
 *                                          optional
 *
 * A target is "<panel id>.<slot name>", or "<panel id>" for that panel's slot "In". A slot that a
 * link names and that the panel doesn't declare is made empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spaghetti
{
	public class Slot
	{
		internal string mstrName;
		internal string mstrData = string.Empty;
		internal Panel mPanel;
		internal List<Slot> mlConnected = new List<Slot>();

		public string GetDataString() { return mstrData; }

		public int GetDataInt() { return mstrData == string.Empty ? 0 : int.Parse( mstrData ); }

		public Slot[] GetConnectedSlots() { return mlConnected.ToArray(); }

		/// <summary>
		/// The panel of the first linked slot; null when nothing is linked.
		/// </summary>
		public Panel GetConnectedPanel() { return mlConnected.Count == 0 ? null : mlConnected[0].mPanel; }

		public Panel GetPanel() { return mPanel; }
	}

	public class Panel
	{
		internal string mstrId;
		internal string mstrType;
		internal List<Slot> mlSlots = new List<Slot>();

		/// <summary>
		/// The slot of that name, or null when the panel has none.
		/// </summary>
		public Slot FindSlot( string strName ) { return mlSlots.Find( s => s.mstrName == strName ); }

		internal Slot GetOrAddSlot( string strName )
		{
			Slot slot = FindSlot( strName );
			if( slot == null )
			{
				slot = new Slot();
				slot.mstrName = strName;
				slot.mPanel = this;
				mlSlots.Add( slot );
			}
			return slot;
		}
	}

	public class SpaghettiMachine : MonoBehaviour
	{
		List<Panel> mlPanels = new List<Panel>();

		public void LoadFromTextAsset( TextAsset asset )
		{
			mlPanels = new List<Panel>();
			List<KeyValuePair<Slot, string>> lLinks = new List<KeyValuePair<Slot, string>>();
			Panel current = null;
			foreach( string strRawLine in asset.text.Split( '\n' ) )
			{
				string strLine = strRawLine.Trim();
				if( strLine == string.Empty || strLine.StartsWith( "#" ) )
					continue;
				if( strLine.StartsWith( "panel " ) )
				{
					int iColon = strLine.IndexOf( ':' );
					current = new Panel();
					current.mstrId = strLine.Substring( 6, iColon - 6 ).Trim();
					current.mstrType = strLine.Substring( iColon + 1 ).Trim();
					mlPanels.Add( current );
					continue;
				}
				string strTargets = null;
				int iArrow = strLine.IndexOf( "->" );
				if( iArrow >= 0 )
				{
					strTargets = strLine.Substring( iArrow + 2 );
					strLine = strLine.Substring( 0, iArrow );
				}
				int iEquals = strLine.IndexOf( '=' );
				Slot slot = current.GetOrAddSlot( ( iEquals >= 0 ? strLine.Substring( 0, iEquals ) : strLine ).Trim() );
				if( iEquals >= 0 )
					slot.mstrData = strLine.Substring( iEquals + 1 ).Trim();
				if( strTargets != null )
					foreach( string strTarget in strTargets.Split( ',' ) )
						lLinks.Add( new KeyValuePair<Slot, string>( slot, strTarget.Trim() ) );
			}
			foreach( KeyValuePair<Slot, string> link in lLinks )
			{
				string[] aParts = link.Value.Split( new[] { '.' }, 2 );
				Panel target = mlPanels.Find( p => p.mstrId == aParts[0] );
				if( target == null )
					throw new FormatException( asset.name + ": no panel " + aParts[0] );
				Slot targetSlot = target.GetOrAddSlot( aParts.Length > 1 ? aParts[1] : "In" );
				link.Key.mlConnected.Add( targetSlot );
				targetSlot.mlConnected.Add( link.Key );
			}
		}

		/// <summary>
		/// The first panel of that type in the file's order.
		/// </summary>
		public Panel FindPanelByType( string strType ) { return mlPanels.Find( p => p.mstrType == strType ); }

		/// <summary>
		/// Every panel in the file's order, so that two machines that loaded one graph match by index.
		/// </summary>
		public Panel[] GetPanels() { return mlPanels.ToArray(); }
	}
}
