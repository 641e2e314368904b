/// <summary>
/// Holds a leaderboard's ID and display name, both set by the constructor.
/// </summary>
public class LeaderboardDetails
{
	public string LeaderboardID;
	public string LeaderboardName;

	public LeaderboardDetails (string leaderboardID, string leaderboardName)
	{
		LeaderboardID = leaderboardID;
		LeaderboardName = leaderboardName;
	}
}
