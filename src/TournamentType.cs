/// <summary>
/// Two values: SinglePlayer is 0 and Multiplayer is 1.
/// </summary>
public enum TournamentType
{
    SinglePlayer,
    Multiplayer
}
