/*
 * Serializable pairing of a RESEARCH_TREE kind with its list of tiers.
 */
using System.Collections.Generic;

[System.Serializable]
public class ResearchTree {
	public RESEARCH_TREE Tree;
	public List<ResearchTier> ResearchTiers = new List<ResearchTier> ();
}
