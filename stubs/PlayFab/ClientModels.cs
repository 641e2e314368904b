// Stand-in for the PlayFab SDK's client models (PlayFab.ClientModels): the requests and results of the calls the
// scripts make, with the fields they set and read.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	/// <summary>
	/// Each class holds only the fields listed here, fewer than the SDK's own models, so code that
	/// touches any other field won't compile against this stub.
	/// </summary>
	public class LoginWithCustomIDRequest { public string TitleId; public string CustomId; public bool? CreateAccount; }
	public class LoginWithKongregateRequest { public string TitleId; public string KongregateId; public string AuthTicket; public bool? CreateAccount; }
	public class LoginWithPlayFabRequest { public string Username; public string Password; }
	public class LoginResult { public string PlayFabId; public bool NewlyCreated; }

	public class AddUsernamePasswordRequest { public string Username; public string Password; public string Email; }
	public class AddUsernamePasswordResult { public string Username; }

	public class SendAccountRecoveryEmailRequest { public string Email; public string TitleId; }
	public class SendAccountRecoveryEmailResult { }

	public class GetAccountInfoRequest { }
	public class GetAccountInfoResult { public UserAccountInfo AccountInfo; }
	public class UserAccountInfo { public string PlayFabId; public string Username; public UserCustomIdInfo CustomIdInfo; }
	public class UserCustomIdInfo { public string CustomId; }

	public class GetUserInventoryRequest { }
	public class GetUserInventoryResult { public List<ItemInstance> Inventory; }
	public class ItemInstance { public string ItemId; public string ItemInstanceId; }
	public class ConsumeItemRequest { public string ItemInstanceId; public int ConsumeCount; }
	public class ConsumeItemResult { public string ItemInstanceId; }

	public class UpdateUserDataRequest { public Dictionary<string, string> Data; }
	public class UpdateUserDataResult { }
	public class GetUserDataRequest { public string PlayFabId; public List<string> Keys; }
	public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }
	public class UserDataRecord { public string Value; }
}
