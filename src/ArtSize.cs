/// <summary>
/// Index into a Spotify album's images, which are listed largest first.
/// </summary>
public enum ArtSize
{
    LARGE = 0,
    MEDIUM = 1,
    SMALL = 2
}
