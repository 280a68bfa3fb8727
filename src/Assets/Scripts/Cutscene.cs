// Cutscene ids for CutsceneManager.Trigger; cutscene N is the scene "Cut<N>".
public static class Cutscene
{
	public const int BossHere = 12;
	public const int JennyInnerMonologue = 17;
	public const int JennyAxeThrowing = 18;
}
