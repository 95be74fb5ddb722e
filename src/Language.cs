/// <summary>
/// The languages the screens, links and category lists come in.
/// </summary>
public enum Language
{
    English,
    French
}
