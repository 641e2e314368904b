/*
 * Asset holding the game's definition tables, from species to research trees, shown through
 * FullInspector's inspector. Each list starts empty, and other code reads it by lookup; for
 * example, Species.World searches Worlds by WorldID.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using FullInspector;


using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
[fiInspectorOnly]
public class GameData : ScriptableObject {
	public List<Species> Species = new List<Species>();
	public List<Mutation> Mutations = new List<Mutation>();
	public List<Power> Powers = new List<Power>();
	public List<GameDialog> GameDialog = new List<GameDialog>();
	public List<AchievementData> Achievements = new List<AchievementData>();
    public List<ShopItemData> ShopItems = new List<ShopItemData>();
    public List<RAD> RADs = new List<RAD>();
	public List<World> Worlds = new List<World>();
	public List<TipData> Tips = new List<TipData>();
    public List<ArtifactData> Artifacts = new List<ArtifactData>();
	public List<ResearchTree> ResearchTrees = new List<ResearchTree>();
}
