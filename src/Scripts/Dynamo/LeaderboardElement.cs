using P31RestKit;
using Daltebex.Dynamo;

/// <summary>
/// This is a class to hold an element in a leaderboard
/// </summary>
public class LeaderboardElement  {
	public long score;
	public string id = null;
	public string name = null;
	public string picURL = null;

	/// <summary>
	/// Stores the given values as they are, including nulls, without any checks.
	/// </summary>
	public LeaderboardElement(long score, string id, string name, string picURL) {
		this.score = score;
		this.id = id;
		this.name = name;
		this.picURL = picURL;
	}
}
