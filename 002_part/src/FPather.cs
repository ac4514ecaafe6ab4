/// <summary>
/// The world's path finder, made once per level (FWorld.Pather). The board's moves are single
/// swaps between neighbouring tiles, so nothing in the game asks it for a path: it holds no state.
/// </summary>
public class FPather
{
}
