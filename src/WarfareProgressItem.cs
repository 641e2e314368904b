/*
 * Records the state of one warfare cell by its ID, for saving through ISerializable. The obscured
 * ID is written as a plain string and restored from one.
 */
using System;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary; 

[Serializable] 
public class WarfareProgressItem : ISerializable
{
	/// <summary>
	/// Starts empty so the ID is never null before it is first assigned.
	/// </summary>
	public ObscuredString WarfareCellID = string.Empty;
	public WARFARE_CELL_STATE CellState;

    public WarfareProgressItem(string id, WARFARE_CELL_STATE state) {
        WarfareCellID = id;
        CellState = state;
    }
	
	// Special constructor that supports deserialization
	private WarfareProgressItem(SerializationInfo info, StreamingContext context) {
		WarfareCellID = (string)info.GetValue("WarfareCellID", typeof(string));
		CellState = (WARFARE_CELL_STATE)info.GetValue("CellState", typeof(WARFARE_CELL_STATE));
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context) {
		// The ID is written through ToString, so it is stored as plain text.
		info.AddValue("WarfareCellID", WarfareCellID.ToString());
		info.AddValue("CellState", CellState);
    }
}
