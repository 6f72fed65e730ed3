/*
 * Plays the engine's part for the game: loads the start menu, then reads commands, one a line,
 * from standard input and prints, after each, what the game drew (see Host). Options:
 * --platform WindowsPlayer|OSXPlayer plays as on that system.
 */
using System;
using UnityEngine;

public static class Program
{
	public static void Main( string[] args )
	{
		int iPlatform = Array.IndexOf( args, "--platform" );
		if( iPlatform >= 0 && iPlatform + 1 < args.Length )
			Application.platform = Enum.Parse<RuntimePlatform>( args[iPlatform + 1] );
		Console.WriteLine( Host.Start() );
		string strLine;
		while( !Engine.QuitRequested && ( strLine = Console.ReadLine() ) != null )
		{
			if( strLine.Trim() == string.Empty )
				continue;
			Console.WriteLine( "> " + strLine );
			Console.WriteLine( Host.Run( strLine ) );
		}
	}
}
