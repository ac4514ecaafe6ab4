/// <summary>
/// Small helpers the game shares. For now only what the framework's files call (FLineNode); the
/// game's own members come with the rest of the game.
/// </summary>
public static class FUtil
{
    /// <summary>Below this a length or scale counts as zero (a division by it is skipped).</summary>
    public const float Epsilon = 0.0001f;
}
