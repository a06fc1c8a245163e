/// <summary>
/// Three values in declared order, 0 to 2: Normal, ResetDaily and ResetWeekly.
/// </summary>
public enum LeaderboardType
{
    Normal,
    ResetDaily,
    ResetWeekly
}
