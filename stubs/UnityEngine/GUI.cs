/*
 * Stand-in for the engine's immediate-mode GUI (GUI, GUILayout, GUILayoutUtility, GUIUtility,
 * GUIStyle, GUISkin, GUIContent, Event): nothing is rendered, the Repaint pass writes a text screen
 * (GUI.Drawn) that the host prints. Each frame calls every script's OnGUI for a Layout pass, then,
 * when the host gave an input event, for that event and a new Layout, then for Repaint. Layout
 * records the controls and groups of each area and places them with a simple flow layout; the
 * other passes replay that placement, so that GetLastRect answers. Not the engine.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum EventType { MouseDown, MouseUp, KeyDown, ScrollWheel, Repaint, Layout, Used }

	public class Event
	{
		public static Event current;
		public EventType type;
		public int button;
		public char character;
		public Vector2 mousePosition;
		public Vector2 delta;

		public bool isMouse { get { return type == EventType.MouseDown || type == EventType.MouseUp; } }

		public void Use() { type = EventType.Used; }
	}

	public class GUIStyle
	{
		public string name = string.Empty;
		public float fixedWidth;
		public float fixedHeight;
	}

	/// <summary>
	/// A placeholder skin: every style exists, blank, under any name asked for.
	/// </summary>
	public class GUISkin : Object
	{
		Dictionary<string, GUIStyle> mStyles = new Dictionary<string, GUIStyle>();

		/// <summary>
		/// A style name that the skin lacks makes a new blank style and stores it under that name
		/// here. In Unity, FindStyle returns null for such a name.
		/// </summary>
		public GUIStyle FindStyle( string styleName )
		{
			GUIStyle style;
			if( !mStyles.TryGetValue( styleName, out style ) )
			{
				style = new GUIStyle();
				style.name = styleName;
				mStyles[styleName] = style;
			}
			return style;
		}

		public GUIStyle GetStyle( string styleName ) { return FindStyle( styleName ); }
	}

	public class GUIContent
	{
		public string text;
		public Texture image;

		public GUIContent( string text, Texture image ) { this.text = text; this.image = image; }
	}

	public class GUILayoutOption
	{
		internal int miKind; // 0 width, 1 height, 2 min width, 3 max width
		internal float mfValue;

		internal GUILayoutOption( int iKind, float fValue ) { miKind = iKind; mfValue = fValue; }
	}

	public static class GUIUtility
	{
		/// <summary>
		/// No GUI control ever holds the mouse here.
		/// </summary>
		public static int hotControl { get { return 0; } }
	}

	public static class GUILayoutUtility
	{
		/// <summary>
		/// During a Layout pass this gives whatever rect the last non-Layout control or group left
		/// in mLastRect. Unity gives a placeholder rect during Layout.
		/// </summary>
		public static Rect GetLastRect() { return GUI.mLastRect; }
	}

	/// <summary>
	/// A control, a space, a flexible space, a group or a whole area, as the Layout pass records it.
	/// </summary>
	class LayoutNode
	{
		public bool mbGroup, mbHorizontal, mbFlexible, mbScroll, mbFixedW, mbFixedH, mbStretchW, mbStretchH;
		public float mfSpace = -1f;
		public float w, h;
		public float mfContentHeight;
		public Vector2 mvScroll;
		public GUILayoutOption[] maOptions = new GUILayoutOption[0];
		public Rect mRect;
		public List<LayoutNode> mlChildren = new List<LayoutNode>();
		public int miCursor;

		public void ApplyOptions( GUILayoutOption[] aOptions )
		{
			foreach( GUILayoutOption o in aOptions )
			{
				switch( o.miKind )
				{
					case 0: w = o.mfValue; mbFixedW = true; break;
					case 1: h = o.mfValue; mbFixedH = true; break;
					case 2: w = Mathf.Max( w, o.mfValue ); break;
					case 3: w = Mathf.Min( w, o.mfValue ); break;
				}
			}
		}

		float Main( LayoutNode c ) { return c.mfSpace >= 0f ? c.mfSpace : c.mbFlexible ? 0f : mbHorizontal ? c.w : c.h; }

		bool Flexible( LayoutNode c ) { return c.mbFlexible || ( c.mbGroup && ( mbHorizontal ? c.mbStretchW : c.mbStretchH ) ); }

		/// <summary>
		/// The natural size from the children, and whether the group stretches in each direction.
		/// </summary>
		public void Measure()
		{
			float fMain = 0f, fCross = 0f;
			foreach( LayoutNode c in mlChildren )
			{
				fMain += Main( c );
				if( c.mfSpace < 0f && !c.mbFlexible )
					fCross = Mathf.Max( fCross, mbHorizontal ? c.h : c.w );
			}
			w = mbHorizontal ? fMain : fCross;
			h = mbHorizontal ? fCross : fMain;
			mfContentHeight = h;
			if( mbScroll )
				h = 0f;
			ApplyOptions( maOptions );
			mbStretchW = !mbFixedW && ( mbScroll || mlChildren.Any( c => ( c.mbFlexible && mbHorizontal ) || ( c.mbGroup && c.mbStretchW ) ) );
			mbStretchH = !mbFixedH && ( mbScroll || mlChildren.Any( c => ( c.mbFlexible && !mbHorizontal ) || ( c.mbGroup && c.mbStretchH ) ) );
		}

		/// <summary>
		/// Places the children in a rect: flexible ones share what the others leave, groups fill
		/// the cross direction.
		/// </summary>
		public void Place( Rect r )
		{
			mRect = r;
			if( !mbGroup )
				return;
			float fUsed = 0f;
			int iFlexible = 0;
			foreach( LayoutNode c in mlChildren )
			{
				fUsed += Main( c );
				if( Flexible( c ) )
					iFlexible++;
			}
			float fShare = iFlexible > 0 ? Mathf.Max( 0f, ( mbHorizontal ? r.width : r.height ) - fUsed ) / iFlexible : 0f;
			float fPosition = mbHorizontal ? r.x : r.y - mvScroll.y;
			foreach( LayoutNode c in mlChildren )
			{
				float fMain = Main( c ) + ( Flexible( c ) ? fShare : 0f );
				float fCross = c.mbGroup ? ( mbHorizontal ? ( c.mbFixedH ? c.h : r.height ) : ( c.mbFixedW ? c.w : r.width ) ) : ( mbHorizontal ? c.h : c.w );
				c.Place( mbHorizontal ? new Rect( fPosition, r.y, fMain, fCross ) : new Rect( r.x, fPosition, fCross, fMain ) );
				fPosition += fMain;
			}
		}

		public LayoutNode Next()
		{
			return miCursor < mlChildren.Count ? mlChildren[miCursor++] : null;
		}
	}

	public static class GUI
	{
		enum Kind { Label, Button, Toggle, TextField, PasswordField, Texture }

		class Clickable
		{
			public string mstrText, mstrStyle;
			public Rect mRect;
		}

		static GUISkin mDefaultSkin = new GUISkin();
		public static GUISkin skin = mDefaultSkin;
		public static Color color = Color.white;

		/// <summary>
		/// What the last Repaint pass drew, in order, one entry a control or texture.
		/// </summary>
		public static readonly List<string> Drawn = new List<string>();

		static MonoBehaviour mCurrent;
		static Dictionary<MonoBehaviour, List<LayoutNode>> mAreas = new Dictionary<MonoBehaviour, List<LayoutNode>>();
		static Stack<LayoutNode> mStack = new Stack<LayoutNode>();
		static Stack<Vector2> mOrigins = new Stack<Vector2>();
		static int miAreaCursor;
		internal static Rect mLastRect;
		static bool mbRecordClickables;
		static List<Clickable> mlClickables = new List<Clickable>();
		static int miClickable;
		static int miClickTarget = -1;
		static string mstrClick;
		static string mstrTyped;
		static Event mPendingEvent;

		public static int depth
		{
			get { return mCurrent == null ? 0 : mCurrent.miGuiDepth; }
			set { if( mCurrent != null ) mCurrent.miGuiDepth = value; }
		}

		#region Host
		/// <summary>
		/// In the next frame, the control with this text (or, when it has none, this style's name)
		/// is clicked: the first that has it exactly, else the first whose text starts with it.
		/// </summary>
		public static void Click( string strText )
		{
			mstrClick = Normalize( strText );
			SetEvent( EventType.MouseUp, 0, '\0', 0f );
		}

		/// <summary>
		/// The next text or password field drawn returns this text.
		/// </summary>
		public static void Type( string strText ) { mstrTyped = strText; }

		public static void PressEnter() { SetEvent( EventType.KeyDown, 0, '\n', 0f ); }

		internal static void SetEvent( EventType type, int iButton, char cCharacter, float fDelta )
		{
			mPendingEvent = new Event();
			mPendingEvent.type = type;
			mPendingEvent.button = iButton;
			mPendingEvent.character = cCharacter;
			mPendingEvent.delta = new Vector2( 0f, fDelta );
		}

		internal static void Reset()
		{
			mAreas.Clear();
			mPendingEvent = null;
			mstrClick = null;
			mstrTyped = null;
			Drawn.Clear();
		}
		#endregion

		#region Passes
		internal static void RunPasses( List<MonoBehaviour> lScripts )
		{
			List<MonoBehaviour> lOrdered = lScripts.OrderBy( mb => mb.miGuiDepth ).ToList();
			mlClickables.Clear();
			mbRecordClickables = true;
			Pass( EventType.Layout, lOrdered );
			mbRecordClickables = false;
			mstrTyped = null;
			miClickTarget = -1;
			if( mstrClick != null )
			{
				miClickTarget = mlClickables.FindIndex( c => c.mstrText == mstrClick );
				if( miClickTarget < 0 )
					miClickTarget = mlClickables.FindIndex( c => c.mstrText != string.Empty && c.mstrText.StartsWith( mstrClick ) );
				if( miClickTarget < 0 )
					miClickTarget = mlClickables.FindIndex( c => c.mstrText == string.Empty && c.mstrStyle == mstrClick );
				if( miClickTarget < 0 )
					Engine.Print( "[Click] no control named " + mstrClick );
				else
					mPendingEvent.mousePosition = mlClickables[miClickTarget].mRect.center;
			}
			if( mPendingEvent != null )
			{
				Pass( mPendingEvent.type, lOrdered );
				Pass( EventType.Layout, lOrdered );
			}
			Drawn.Clear();
			lOrdered.Reverse();
			Pass( EventType.Repaint, lOrdered );
			mPendingEvent = null;
			mstrClick = null;
		}

		static void Pass( EventType type, List<MonoBehaviour> lScripts )
		{
			Event e = new Event();
			e.type = type;
			e.mousePosition = new Vector2( Input.mousePosition.x, Screen.height - Input.mousePosition.y );
			if( mPendingEvent != null && type == mPendingEvent.type )
			{
				e.button = mPendingEvent.button;
				e.character = mPendingEvent.character;
				e.delta = mPendingEvent.delta;
				if( mstrClick != null )
					e.mousePosition = mPendingEvent.mousePosition;
			}
			Event.current = e;
			miClickable = 0;
			foreach( MonoBehaviour mb in lScripts )
			{
				if( !Engine.IsRunning( mb ) )
					continue;
				mCurrent = mb;
				skin = mDefaultSkin;
				color = Color.white;
				miAreaCursor = 0;
				mStack.Clear();
				mOrigins.Clear();
				if( type == EventType.Layout )
					mAreas[mb] = new List<LayoutNode>();
				OpenArea( new Rect( 0f, 0f, Screen.width, Screen.height ) );
				Engine.Call( mb, "OnGUI" );
				while( mStack.Count > 1 )
					CloseGroup();
				while( mStack.Count > 0 )
					CloseArea();
				mCurrent = null;
			}
		}
		#endregion

		#region Layout
		static bool IsLayout { get { return Event.current.type == EventType.Layout; } }

		internal static void OpenArea( Rect r )
		{
			LayoutNode area;
			List<LayoutNode> lAreas = mAreas.ContainsKey( mCurrent ) ? mAreas[mCurrent] : new List<LayoutNode>();
			if( IsLayout || miAreaCursor >= lAreas.Count )
			{
				area = new LayoutNode();
				area.mbGroup = true;
				if( IsLayout )
					lAreas.Add( area );
			}
			else
				area = lAreas[miAreaCursor++];
			area.mRect = new Rect( 0f, 0f, r.width, r.height );
			area.miCursor = 0;
			Vector2 vParent = mOrigins.Count > 0 ? mOrigins.Peek() : Vector2.zero;
			mOrigins.Push( vParent + new Vector2( r.x, r.y ) );
			mStack.Push( area );
		}

		internal static void CloseArea()
		{
			LayoutNode area = mStack.Pop();
			mOrigins.Pop();
			if( IsLayout )
			{
				area.Measure();
				area.Place( area.mRect );
			}
		}

		internal static LayoutNode OpenGroup( bool bHorizontal, bool bScroll, GUILayoutOption[] aOptions )
		{
			LayoutNode group = IsLayout ? null : mStack.Peek().Next();
			if( group == null || !group.mbGroup )
			{
				group = new LayoutNode();
				group.mbGroup = true;
				group.mbHorizontal = bHorizontal;
				group.mbScroll = bScroll;
				group.maOptions = aOptions;
				if( IsLayout )
					mStack.Peek().mlChildren.Add( group );
			}
			group.miCursor = 0;
			mStack.Push( group );
			return group;
		}

		internal static void CloseGroup()
		{
			LayoutNode group = mStack.Pop();
			if( IsLayout )
				group.Measure();
			else
				mLastRect = group.mRect;
		}

		internal static void AddSpace( float fPixels, bool bFlexible )
		{
			if( IsLayout )
			{
				LayoutNode space = new LayoutNode();
				space.mfSpace = bFlexible ? -1f : Mathf.Max( 0f, fPixels );
				space.mbFlexible = bFlexible;
				mStack.Peek().mlChildren.Add( space );
			}
			else
				mStack.Peek().Next();
		}

		/// <summary>
		/// The rect of the next control, relative to the area, from the last Layout pass.
		/// </summary>
		static Rect LayoutRect( string strText, Texture image, GUIStyle style, GUILayoutOption[] aOptions, bool bField )
		{
			if( !IsLayout )
			{
				LayoutNode node = mStack.Peek().Next();
				mLastRect = node == null ? new Rect() : node.mRect;
				return mLastRect;
			}
			LayoutNode control = new LayoutNode();
			string strPlain = StripTags( strText );
			if( strPlain.Length > 0 )
			{
				string[] aLines = strPlain.Split( '\n' );
				// Text size here is guessed from character counts: 7 px a character plus 8, and 18
				// px a line plus 6. For "Play" that is 4 × 7 + 8 = 36 wide and 1 × 18 + 6 = 24
				// high. Unity measures the text with the style's font and padding instead.
				control.w = aLines.Max( l => l.Length ) * 7f + 8f;
				control.h = aLines.Length * 18f + 6f;
			}
			if( image != null )
			{
				control.w = Mathf.Max( control.w, image.width );
				control.h += image.height;
			}
			if( control.h == 0f )
			{
				control.w = 8f;
				control.h = 24f;
			}
			if( bField )
				control.w = Mathf.Max( control.w, 100f );
			if( style != null && style.fixedWidth > 0f )
				control.w = style.fixedWidth;
			if( style != null && style.fixedHeight > 0f )
				control.h = style.fixedHeight;
			control.ApplyOptions( aOptions );
			mStack.Peek().mlChildren.Add( control );
			return new Rect( 0f, 0f, 1f, 1f );
		}

		internal static Vector2 ScrollView( Vector2 vScroll )
		{
			LayoutNode view = OpenGroup( false, true, new GUILayoutOption[0] );
			Event e = Event.current;
			if( IsLayout )
				view.mvScroll = vScroll;
			Rect rScreen = view.mRect;
			rScreen.x += mOrigins.Peek().x;
			rScreen.y += mOrigins.Peek().y;
			float fMax = Mathf.Max( 0f, view.mfContentHeight - view.mRect.height );
			if( e.type == EventType.ScrollWheel && rScreen.Contains( e.mousePosition ) )
			{
				vScroll.y = Mathf.Clamp( vScroll.y + e.delta.y * 40f, 0f, fMax );
				e.Use();
			}
			if( e.type == EventType.Repaint )
				Drawn.Add( "(scroll " + vScroll.y.ToString( "F0" ) + " of " + fMax.ToString( "F0" ) + ")" );
			return vScroll;
		}
		#endregion

		#region Controls
		static string StripTags( string strText )
		{
			return strText == null ? string.Empty : Regex.Replace( strText, "</?(b|i|color)(=[^>]*)?>", string.Empty );
		}

		static string Normalize( string strText )
		{
			return Regex.Replace( StripTags( strText ), @"\s+", " " ).Trim();
		}

		/// <summary>
		/// Places, clicks and draws one control. Returns true when the host's click hit it.
		/// </summary>
		static bool DoControl( Kind kind, string strText, Texture image, GUIStyle style, GUILayoutOption[] aOptions, Rect? fixedRect, bool bValue, char cMask )
		{
			Rect r = fixedRect ?? LayoutRect( strText, image, style, aOptions, kind == Kind.TextField || kind == Kind.PasswordField );
			r.x += mOrigins.Peek().x;
			r.y += mOrigins.Peek().y;
			bool bClicked = false;
			string strShown = strText ?? string.Empty;
			string strStyle = style == null ? string.Empty : style.name;
			if( kind == Kind.Button || kind == Kind.Toggle )
			{
				int iOrdinal = miClickable++;
				if( mbRecordClickables )
				{
					Clickable c = new Clickable();
					c.mstrText = Normalize( strShown );
					c.mstrStyle = strStyle;
					c.mRect = r;
					mlClickables.Add( c );
				}
				if( iOrdinal == miClickTarget && Event.current.type == EventType.MouseUp && mstrClick != null )
				{
					bClicked = true;
					Event.current.Use();
				}
			}
			if( Event.current.type != EventType.Repaint )
				return bClicked;

			string strImage = image == null ? string.Empty : "<" + image.name + ">";
			string strContent = ( strImage + ( strImage != string.Empty && strShown != string.Empty ? " " : string.Empty ) + strShown ).Trim( '\n' );
			string strLine = null;
			switch( kind )
			{
				case Kind.Label: strLine = strContent.Trim() == string.Empty ? null : strContent; break;
				case Kind.Button: strLine = "[" + ( strContent == string.Empty ? strStyle : strContent ) + "]"; break;
				case Kind.Toggle: strLine = ( bValue ? "[x] " : "[ ] " ) + ( strContent == string.Empty ? strStyle : strContent ); break;
				case Kind.TextField: strLine = "{" + strShown + "}"; break;
				case Kind.PasswordField: strLine = "{" + new string( cMask, strShown.Length ) + "}"; break;
				case Kind.Texture: strLine = strImage + " at " + r; break;
			}
			if( strLine != null )
				Drawn.Add( ( color == Color.white ? string.Empty : "(" + color + ") " ) + strLine.Replace( "\n", "\n  " ) );
			return bClicked;
		}

		internal static bool Control( int iKind, string strText, Texture image, GUIStyle style, GUILayoutOption[] aOptions, bool bValue = false )
		{
			return DoControl( (Kind)iKind, strText, image, style, aOptions, null, bValue, '*' );
		}

		internal static string Field( string strText, int iMaxLength, char cMask, GUIStyle style, GUILayoutOption[] aOptions )
		{
			if( mstrTyped != null && IsLayout && mbRecordClickables )
			{
				strText = mstrTyped.Length > iMaxLength ? mstrTyped.Substring( 0, iMaxLength ) : mstrTyped;
				mstrTyped = null;
			}
			DoControl( cMask == '\0' ? Kind.TextField : Kind.PasswordField, strText, null, style, aOptions, null, false, cMask );
			return strText;
		}

		public static bool Button( Rect position, string text, GUIStyle style )
		{
			return DoControl( Kind.Button, text, null, style, null, position, false, '\0' );
		}

		public static void DrawTexture( Rect position, Texture image )
		{
			DoControl( Kind.Texture, null, image, null, null, position, false, '\0' );
		}
		#endregion
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width( float width ) { return new GUILayoutOption( 0, width ); }
		public static GUILayoutOption Height( float height ) { return new GUILayoutOption( 1, height ); }
		public static GUILayoutOption MinWidth( float minWidth ) { return new GUILayoutOption( 2, minWidth ); }
		public static GUILayoutOption MaxWidth( float maxWidth ) { return new GUILayoutOption( 3, maxWidth ); }

		public static void BeginArea( Rect screenRect ) { GUI.OpenArea( screenRect ); }
		/// <summary>
		/// The style is ignored here. In Unity it draws the area's background and sets its padding.
		/// </summary>
		public static void BeginArea( Rect screenRect, GUIStyle style ) { GUI.OpenArea( screenRect ); }
		public static void EndArea() { GUI.CloseArea(); }

		public static void BeginHorizontal( params GUILayoutOption[] options ) { GUI.OpenGroup( true, false, options ); }
		/// <summary>
		/// The style is ignored here, as it is in BeginVertical. In Unity the group's style draws a
		/// background and adds padding and margins that change the layout.
		/// </summary>
		public static void BeginHorizontal( GUIStyle style, params GUILayoutOption[] options ) { GUI.OpenGroup( true, false, options ); }
		public static void EndHorizontal() { GUI.CloseGroup(); }

		public static void BeginVertical( params GUILayoutOption[] options ) { GUI.OpenGroup( false, false, options ); }
		public static void BeginVertical( GUIStyle style, params GUILayoutOption[] options ) { GUI.OpenGroup( false, false, options ); }
		public static void EndVertical() { GUI.CloseGroup(); }

		/// <summary>
		/// Only the vertical scroll position ever changes here, and there are no scrollbars.
		/// Unity's scroll view can also scroll horizontally and draws scrollbars when the content
		/// overflows.
		/// </summary>
		public static Vector2 BeginScrollView( Vector2 scrollPosition ) { return GUI.ScrollView( scrollPosition ); }
		public static void EndScrollView() { GUI.CloseGroup(); }

		public static void FlexibleSpace() { GUI.AddSpace( 0f, true ); }
		public static void Space( float pixels ) { GUI.AddSpace( pixels, false ); }

		public static void Label( string text, params GUILayoutOption[] options ) { GUI.Control( 0, text, null, null, options ); }
		public static void Label( string text, GUIStyle style, params GUILayoutOption[] options ) { GUI.Control( 0, text, null, style, options ); }
		public static void Label( Texture image, params GUILayoutOption[] options ) { GUI.Control( 0, null, image, null, options ); }
		public static void Label( Texture image, GUIStyle style, params GUILayoutOption[] options ) { GUI.Control( 0, null, image, style, options ); }
		public static void Label( GUIContent content, GUIStyle style, params GUILayoutOption[] options ) { GUI.Control( 0, content.text, content.image, style, options ); }

		public static bool Button( string text, params GUILayoutOption[] options ) { return GUI.Control( 1, text, null, GUI.skin.FindStyle( "button" ), options ); }
		public static bool Button( string text, GUIStyle style, params GUILayoutOption[] options ) { return GUI.Control( 1, text, null, style, options ); }
		public static bool Button( GUIContent content, GUIStyle style, params GUILayoutOption[] options ) { return GUI.Control( 1, content.text, content.image, style, options ); }

		/// <summary>
		/// Returns the flipped value when the host clicks it, else the value.
		/// </summary>
		public static bool Toggle( bool value, string text, GUIStyle style, params GUILayoutOption[] options )
		{
			return GUI.Control( 2, text, null, style, options, value ) ? !value : value;
		}

		public static bool Toggle( bool value, Texture image, GUIStyle style, params GUILayoutOption[] options )
		{
			return GUI.Control( 2, null, image, style, options, value ) ? !value : value;
		}

		public static string TextField( string text, GUIStyle style, params GUILayoutOption[] options ) { return GUI.Field( text, int.MaxValue, '\0', style, options ); }
		public static string TextField( string text, int maxLength, GUIStyle style, params GUILayoutOption[] options ) { return GUI.Field( text, maxLength, '\0', style, options ); }
		public static string PasswordField( string password, char maskChar, int maxLength, GUIStyle style, params GUILayoutOption[] options ) { return GUI.Field( password, maxLength, maskChar, style, options ); }
	}
}
