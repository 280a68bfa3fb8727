// The fish boss. Only Tippsie's tips name it; no fight of it is among the game's files, so it stays abstract.
public abstract class Fishbunjin : Enemy
{
}
