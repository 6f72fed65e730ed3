/*
 * The game's enumerations.
 */

/// <summary>
/// Indifferent, then the moods from 0 (angry) to 4. Bad and Vetoed are other names of Angry.
/// </summary>
public enum Mood
{
	Indifferent = -1,
	Angry = 0,
	Bad = 0,
	Vetoed = 0,
	Unhappy = 1,
	Meh = 2,
	Content = 3,
	Happy = 4
}

public enum MoodCriterium
{
	TrackDistance,
	Cost,
	Delay,
	RideTime,
	Scandals,
	Opposition,
	CopyOther,
	Warnings,
	Sins
}

/// <summary>
/// The order in which characters update their mood: later ones can read the earlier ones.
/// </summary>
public enum MoodUpdatePriority
{
	Default,
	AfterOthers
}

/// <summary>
/// Indexes Evaluator's weights 8, 3, 1 and 0.
/// </summary>
public enum Influence
{
	Alpha,
	Beta,
	Gamma,
	Delta
}

/// <summary>
/// In the order of MissionManager's character type names.
/// </summary>
[System.Flags]
public enum CharacterType
{
	Prefect = 1 << 0,
	EuropeanOfficial = 1 << 1,
	RegionalPresident = 1 << 2,
	EnvironmentOfficer = 1 << 3,
	Banker = 1 << 4,
	Concessionaire = 1 << 5,
	TownMayor = 1 << 6,
	VillageMayor = 1 << 7,
	OppositionCouncillor = 1 << 8,
	MarshNaturalist = 1 << 9,
	RiverbankNaturalist = 1 << 10,
	HillsideNaturalist = 1 << 11,
	ParkManager = 1 << 12,
	HealthAgencyOfficer = 1 << 13,
	Archaeologist = 1 << 14,
	Residents = 1 << 15,
	Farmers = 1 << 16,
	Hunter = 1 << 17,
	SmallBusinesses = 1 << 18
}

public enum MissionManagerState
{
	StartScreen,
	TeacherPassword,
	TeacherChoiceScenario,
	TeacherMagicWord,
	PupilMagicWord,
	LegalInfo,
	Credits,
	ScreenNotYetImplemented,
	MissionLoading,
	Mission,
	Instructions,
	CharacterInfoSheet,
	EndScreen
}

public enum PanelStatus
{
	Hidden,
	Closed,
	Opening,
	Open,
	Closing
}

public enum Language
{
	French,
	English
}
