/*
 * Game-data definition of a RAD type: name, description, benefit and stack cap.
 */
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class RAD {
	public RAD_TYPE RADType;
	public string RADName;
	public string RADDescription;
	public ObscuredFloat Benefit;
	public ObscuredInt MaxStacks = 9;
}
