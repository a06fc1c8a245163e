/// <summary>
/// Social networks with explicit values 1 to 3, not starting at 0.
/// </summary>
public enum SocialNetwork
{
    Facebook = 1,
    Twitter = 2,
    GooglePlus = 3
}
