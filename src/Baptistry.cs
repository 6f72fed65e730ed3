/*
 * Hands out random full names from three newline-separated text lists, removing each drawn entry
 * so no first or family name repeats. AwakeSingleton must fill the lists before GetRandomName is
 * called.
 */
using UnityEngine;
using System.Collections.Generic;

public class Baptistry : Singleton<Baptistry>
{
  public TextAsset mMaleNames;
  public TextAsset mFemaleNames;
  public TextAsset mFamilyNames;

  private List<string> mlUnusedMaleNames;
  private List<string> mlUnusedFemaleNames;
  private List<string> mlUnusedFamilyNames;

  public override void AwakeSingleton()
  {
    mlUnusedMaleNames = new List<string>( mMaleNames.text.Split( '\n' ) );
    mlUnusedFemaleNames = new List<string>( mFemaleNames.text.Split( '\n' ) );
    mlUnusedFamilyNames = new List<string>( mFamilyNames.text.Split( '\n' ) );
  }

  public string GetRandomName( bool bMale )
  {
    if( bMale )
      return RandomEntry( mlUnusedMaleNames ) + " " + RandomEntry( mlUnusedFamilyNames );

    return RandomEntry( mlUnusedFemaleNames ) + " " + RandomEntry( mlUnusedFamilyNames );
  }

  private string RandomEntry( List<string> lList )
  {
    // Once a list is used up, this placeholder stands in for that part of the name.
    if( lList.Count == 0 )
      return "<List empty>";

    int iRandomIndex = Random.Range( 0, lList.Count );
    // Trim strips carriage returns and spaces left by splitting on newline alone.
    string sEntry = lList[iRandomIndex].Trim();
    lList.RemoveAt( iRandomIndex );
    return sEntry;
  }
}
