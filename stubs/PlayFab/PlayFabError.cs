// Stand-in for the PlayFab SDK's PlayFabError and PlayFabErrorCode: the error the in-process PlayFab stand-in
// hands to the error callbacks.
namespace PlayFab
{
	public enum PlayFabErrorCode
	{
		AccountNotFound,
		InvalidUsernameOrPassword,
		UsernameNotAvailable,
		ItemNotFound,
		InvalidSessionTicket,
		NotAuthenticated,
		ServiceUnavailable
	}

	public class PlayFabError
	{
		public PlayFabErrorCode Error;
		public string ErrorMessage;
	}
}
