/*
 * Saved purchase count for one in-app purchase ID, serialized through ISerializable under the keys
 * PurchaseCount and IAPID.
 */
using System.Runtime.Serialization;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class PurchaseItem : ISerializable {
	public ObscuredInt PurchaseCount;
	public string IAPID;
		
	#region ISerializable implementation

	public PurchaseItem(string iapID, int purchaseCount) {
		IAPID = iapID;
		PurchaseCount = purchaseCount;
	}

	PurchaseItem (SerializationInfo info, StreamingContext context)
	{
		// Reset the property value using the GetValue method.
		PurchaseCount = (int)info.GetValue("PurchaseCount", typeof(int));
		IAPID = (string)info.GetValue("IAPID", typeof(string));
	}

	public void GetObjectData (SerializationInfo info, StreamingContext context)
	{
		// The int cast unwraps the ObscuredInt so the saved value can be read back as a plain int.
		info.AddValue("PurchaseCount", (int)PurchaseCount);
		info.AddValue("IAPID", (string)IAPID);
	}
		
	#endregion
}
