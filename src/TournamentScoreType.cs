/// <summary>
/// Two values for how a tournament is ranked: Score is 0 and Wins is 1.
/// </summary>
public enum TournamentScoreType
{
    Score,
    Wins
}
