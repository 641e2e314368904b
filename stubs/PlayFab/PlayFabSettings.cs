// Stand-in for the PlayFab SDK's PlayFabSettings: only the title id the scripts set and read.
namespace PlayFab
{
	public static class PlayFabSettings
	{
		public static string TitleId;
	}
}
