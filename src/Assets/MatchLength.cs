/// <summary>
/// Two match length choices, Points11 and Points21, valued 0 and 1.
/// </summary>
public enum MatchLength
{
    Points11,
    Points21
}
