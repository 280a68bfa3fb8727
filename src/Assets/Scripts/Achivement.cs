/// <summary>
/// The achievements; AndroidGotAchivement sends each one's name as its id.
/// </summary>
public enum Achivement
{
	ToolAssisted,
	Elementary,
	Wanderer,
	KeepYourCool,
	JustDewIt,
	ThreeHoursDungeon,
	KeepinItJenny,
	CrayonPumping,
	MyBrainIsLarge,
	TheHardWay,
	NumberOneFan,
	MasterfullyExecutedFailure,
	StratosphericPicnic,
	TechnicalPacifist
}
