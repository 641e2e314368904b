using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The game's data asset (src/GameData.json) read as the host reads it, then a new game started on it:
// every row the load and the start path look up must be there.
public class GameDataTests
{
	static T[] All<T>() { return (T[])Enum.GetValues(typeof(T)); }

	[Fact]
	public void NewGameFindsEveryRowItLooksUp()
	{
		// Up to the first tutorial dialog.
		GameScene.Start();
		GameScene.Until(() => TutorialController.Instance.CurrentDialogSequence == DIALOG_SEQUENCE.WELCOME, 5f);

		Assert.Empty(Engine.Exceptions);
		lock (Engine.Log) {
			Assert.DoesNotContain(Engine.Log, l => l.Contains("no longer in-game") || l.Contains("missing") || l.Contains("unmapped") || l.Contains("no case mapped"));
		}

		GameData data = DataController.Instance.GameData;
		GameState g = DataController.Instance.CurrentGameState;
		PopulationController pc = PopulationController.Instance;

		// The load pairs one save item with each table row; a missing row drops the item.
		Assert.Equal(All<MUTATION_TYPE>().OrderBy(t => t), g.MutationItems.Select(i => i.MutationType).OrderBy(t => t));
		Assert.Equal(All<RAD_TYPE>().OrderBy(t => t), g.RADItems.Select(i => i.RADType).OrderBy(t => t));
		Assert.Equal(All<ARTIFACT_TYPE>().Where(t => t != ARTIFACT_TYPE.NONE).OrderBy(t => t), g.ArtifactItems.Select(i => i.ArtifactType).OrderBy(t => t));
		Assert.Equal(All<ACHIEVEMENT_TYPE>().OrderBy(t => t), g.AchievementItems.Select(i => i.AchievementType).OrderBy(t => t));
		Assert.All(All<MUTATION_TYPE>(), t => Assert.True(pc.MutationBenefits.ContainsKey(t), t.ToString()));
		Assert.All(All<RAD_TYPE>(), t => Assert.True(pc.RADBenefits.ContainsKey(t), t.ToString()));
		Assert.All(g.ArtifactItems, i => Assert.NotNull(i.ArtifactData));
		Assert.All(g.AchievementItems, i => {
			i.ResetAchievementState();
			Assert.True(i.ad.AchievementIDs.Length >= (int)i.ad.AchievementLevels, i.AchievementType.ToString());
		});
		Assert.NotEmpty(g.ResearchItems);
		Assert.All(g.ResearchItems, i => Assert.NotNull(i.ResearchData.ResearchTier.ResearchTree));
		Assert.All(All<RESEARCH_TREE>(), t => Assert.Contains(data.ResearchTrees, rt => rt.Tree == t));

		// Species 1-35, five to a world, each world present; a new game is in world 1 with species 1.
		Assert.Equal(1, pc.CurrentSpecies.SpeciesID);
		Assert.Equal(1, g.CurrentWorldID);
		for (int id = 1; id <= 35; id++) {
			Species s = data.Species.Find(i => i.SpeciesID == id);
			Assert.NotNull(s);
			Assert.Equal((id - 1) / 5 + 1, s.World.WorldID);
			if (id <= 5)
				Assert.Equal(g.CurrentWorld, s.World.WorldType);
		}

		// Every power, with a hot key the key handler can parse; every power research unlocks.
		Assert.All(All<POWER_TYPE>(), t => {
			Power p = data.Powers.Find(i => i.PowerType == t);
			Assert.NotNull(p);
			Assert.NotNull(p.FormattedPowerDescription());
			if (!string.IsNullOrEmpty(p.HotKey))
				Enum.Parse(typeof(KeyCode), p.HotKey);
		});
		Assert.All(g.ResearchItems.Select(i => i.ResearchData).Where(r => r.ResearchTypeReward == RESEARCH_REWARD_TYPE.POWER_UNLOCKED),
			r => Assert.Contains(data.Powers, p => p.PowerType == r.PowerGranted));

		// The shop rows the code names by product id: gods, potions and the two packs offered on evolving.
		string prefix = Constants.VITA_IAP.Substring(0, Constants.VITA_IAP.LastIndexOf('.') + 1);
		string[] ids = {
			Constants.VITA_IAP, Constants.LOKO_IAP, Constants.TUNDA_IAP, Constants.FORTUA_IAP,
			Constants.ENERGY_POTION_IAP, Constants.BREEDING_POTION_IAP, Constants.HOTMINUTE_POTION_IAP,
			Constants.FARSIGHT_POTION_IAP, Constants.TIMEWARP_POTION_IAP, prefix + "superevolverpack", prefix + "worldconquerorpack"
		};
		Assert.All(ids, id => Assert.Contains(data.ShopItems, i => (string)i.IAPID == id));
		g.UpdatePotionCount(1, Constants.TIMEWARP_POTION_IAP, false);
		Assert.Equal(1, (int)g.PotionCountTimeWarp);

		// A dialog with lines for every sequence the tutorial spawns; the first one is showing.
		DIALOG_SEQUENCE[] neverSpawned = { DIALOG_SEQUENCE.NONE, DIALOG_SEQUENCE.UNUSED, DIALOG_SEQUENCE.FIRST_WIN, DIALOG_SEQUENCE.PORTAL_INTRO, DIALOG_SEQUENCE.POTIONS_INTRO };
		Assert.All(All<DIALOG_SEQUENCE>().Except(neverSpawned), s => {
			GameDialog d = data.GameDialog.Find(i => i.DialogSequence == s);
			Assert.True(d != null && d.DialogLines.Length > 0 && d.DialogLines.All(l => l.Dialog != null), s.ToString());
		});
		Assert.Equal(DIALOG_SEQUENCE.WELCOME, TutorialController.Instance.DialogController.GameDialog.DialogSequence);

		// The splash found a tip for this platform.
		Assert.Contains(data.Tips, t => t.Mobile);
		Assert.StartsWith("[00FF00]Tip[-]: " + data.Tips.First(t => t.Mobile).Tip, UnityEngine.Object.FindObjectOfType<IntroController>().TipLabel.text);
	}
}
