/*
 * Lists finished dialogs, newest first, in a scrolling table. Each dialog has a header and, unless
 * collapsed, its lines. The whole table is rebuilt from the pool on every open and on every header
 * toggle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PastDialogPanelController : CloseablePanel
{
	public PastDialogHeaderController PastDialogHeaderControllerPrefab;
	public PastDialogItemController PastDialogItemControllerPrefab;
	public UITable PastDialogItemsTable;

	private GameState g;

	protected override void ResetState()
	{
		base.ResetState();
		g = Singleton<DataController>.Instance.CurrentGameState;

		ReAddTableContents();
		StartCoroutine(FixTable(true));
	}

	private void ReAddTableContents()
	{
		// remove past item table contents
		PooledObject[] oldItems = PastDialogItemsTable.GetComponentsInChildren<PooledObject>(true);

		foreach (PooledObject o in oldItems)
		{
			o.ReturnToPool();
		}

		AddDialogs();
	}

	/// <summary>
	/// A coroutine with no wait, so it runs to completion inside StartCoroutine. Only a fresh open
	/// resets the scroll position.
	/// </summary>
	private IEnumerator FixTable(bool resetPosition)
	{
		PastDialogItemsTable.Reposition();

		// need to manually position table and reset scroll panel

		if (resetPosition)
		{
			UIScrollView sv = PastDialogItemsTable.GetComponentInParent<UIScrollView>();
			sv.ResetPosition();
		}

		yield break;
	}

	private void AddDialogs()
	{
		// Iterates backwards so the most recently finished dialog appears at the top.
		for (int i = g.DialogsFinished.Count - 1; i >= 0; i--)
		{
			bool useLeft = true;

			DIALOG_SEQUENCE d = (DIALOG_SEQUENCE)g.DialogsFinished[i];

			GameDialog gd = Singleton<DataController>.Instance.GameData.GameDialog.Find(dd => dd.DialogSequence == d);

			if (gd != null)
			{
				AddDialogHeaderToTable(gd);
				
				// add dialog lines to table IF they're not collapsed
				if (gd.ShowFullDialogInPastDialogPanel)
				{
					// Lines start on the left and switch sides each time the speaker changes.
					DIALOG_CHARACTER c = gd.DialogLines[0].Character;

					foreach (DialogLine l in gd.DialogLines)
					{
						if (l.Character != c)
						{
							c = l.Character;
							useLeft = !useLeft;
						}
						AddDialogLineToTable(l, useLeft);
					}
					
					// add next header
					useLeft = !useLeft;
				}
			}
			else
			{
				Debug.Log("missing seq: " + d);
				// A finished sequence that has no dialog data is dropped from the saved list after
				// it is logged.
				g.DialogsFinished.Remove((int)d);
			}
		}
	}

	private void AddDialogHeaderToTable(GameDialog d)
	{
		PastDialogHeaderController dh = PastDialogHeaderControllerPrefab.GetPooledInstance<PastDialogHeaderController>(PastDialogItemsTable.transform);
		dh.InitWithDialog(d, this);
	}

	private void AddDialogLineToTable(DialogLine dl, bool useLeftSide)
	{
		PastDialogItemController di = PastDialogItemControllerPrefab.GetPooledInstance<PastDialogItemController>(PastDialogItemsTable.transform);
		di.InitWithDialogLine(dl, useLeftSide);
	}

	/// <summary>
	/// Flips whether this dialog is shown in full and rebuilds the table. The scroll position is
	/// kept so the view stays on the toggled section.
	/// </summary>
	public void SectionHeaderToggled(GameDialog d)
	{
		d.ShowFullDialogInPastDialogPanel = !d.ShowFullDialogInPastDialogPanel;
		ReAddTableContents();
		StartCoroutine(FixTable(false));
	}
}
