/*
 * Saved count of one RAD type owned, serialized as an int and an enum under the keys RADCount and
 * RADType.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Runtime.Serialization;

[System.Serializable]
public class RADItem : ISerializable {
	public ObscuredInt RADCount;
	public RAD_TYPE RADType;

	#region ISerializable implementation

	public RADItem(RAD_TYPE radType, int radCount) {
		RADType = radType;
		RADCount = radCount;
	}

	RADItem (SerializationInfo info, StreamingContext context)
	{
		// Reset the property value using the GetValue method.
		RADCount = (int)info.GetValue("RADCount", typeof(int));
		RADType = (RAD_TYPE)info.GetValue("RADType", typeof(RAD_TYPE));
	}

	public void GetObjectData (SerializationInfo info, StreamingContext context)
	{
		info.AddValue("RADCount", (int)RADCount);
		info.AddValue("RADType", RADType);
	}

	#endregion

	public int UpgradeCost () {
		// Cost grows by one for each owned stack: a count of 0 costs 1, and a count of 4 costs 5.
		return RADCount + 1;
	}
}
