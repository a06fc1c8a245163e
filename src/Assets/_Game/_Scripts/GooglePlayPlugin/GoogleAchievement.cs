/// <summary>
/// One achievement's id, unlocked flag and current steps, filled by
/// GooglePlayGames.GetAchievements.
/// </summary>
public class GoogleAchievement
{
    public string id;
    public bool unlocked;
    public int steps;
}
