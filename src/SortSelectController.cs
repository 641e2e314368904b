using UnityEngine;

/// <summary>
/// Popup for choosing how Derp cards are ordered: the unassigned Derps, or the Derps of the open
/// job roster. The choice is saved as a preference, applied at once, and the popup closes.
/// </summary>
public class SortSelectController : CloseablePanel
{
	public UILabel CurrentSortLabel;

	private bool unassigned;

	public void SetSortModes(bool unassignedDerps)
	{
		unassigned = unassignedDerps;
		PanelTitle.text = unassigned ? "Sort Unassigned" : "Sort Assigned";
		CurrentSortLabel.text = "Now: " + SBUtils.SortModeDescriptionForSortType(CurrentSortMode());
	}

	string SortPrefKey()
	{
		return unassigned ? "USER_PREF_UNASSIGNED_DERP_SORT_MODE" : "USER_PREF_ASSIGNED_DERP_SORT_MODE";
	}

	DERP_SORT_MODE CurrentSortMode()
	{
		return (DERP_SORT_MODE)Singleton<DataController>.Instance.CurrentGameState.GetIntPlayerPref(SortPrefKey(), 0);
	}

	public void LastAddedButtonPressed() { SortModeSelected(DERP_SORT_MODE.LAST_ADDED); }
	public void XPAscendingButtonPressed() { SortModeSelected(DERP_SORT_MODE.XP_ASCENDING); }
	public void XPDescendingButtonPressed() { SortModeSelected(DERP_SORT_MODE.XP_DESCENDING); }
	public void StatsAscendingButtonPressed() { SortModeSelected(DERP_SORT_MODE.STATS_ASCENDING); }
	public void StatsDescendingButtonPressed() { SortModeSelected(DERP_SORT_MODE.STATS_DESCENDING); }

	public void SortModeSelected(DERP_SORT_MODE sortMode)
	{
		Singleton<DataController>.Instance.CurrentGameState.SetIntPlayerPref(SortPrefKey(), (int)sortMode);

		if (unassigned)
		{
			Singleton<PopulationController>.Instance.SortCreatureCards();
		}
		else if (Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController != null)
		{
			Singleton<GlobalUIController>.Instance.CurrentNodeDetailsController.SortCreatureCards();
		}

		CloseButtonPressed();
	}
}
