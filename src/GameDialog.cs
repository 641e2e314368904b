/*
 * Serializable description of one dialog sequence: its lines, quest flag and skippability.
 */
using System;

[Serializable]
public class GameDialog {
	public string DialogSequenceName;
	public DIALOG_SEQUENCE DialogSequence;
	public bool Quest;
	public DialogLine[] DialogLines;
	public bool Skippable = true;
	[NonSerialized, UnityEngine.HideInInspector]
	public bool ShowFullDialogInPastDialogPanel;
}
