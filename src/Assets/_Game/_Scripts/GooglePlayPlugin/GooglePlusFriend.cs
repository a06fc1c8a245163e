/// <summary>
/// A friend's id, display name and picture URL, filled by GooglePlayGames.GetFriends.
/// </summary>
public class GooglePlusFriend
{
    public string id;
    public string name;
    public string pic;
}
