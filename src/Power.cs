/*
 * Game-data definition of a player power, with methods that derive its effective values from live
 * game state. AdjustedBenefit and AdjustedDuration apply the SUPER_POWERED multiplier, activated
 * artifacts and the power-duration mutation. FormattedPowerDescription puts those values into the
 * description text, and Actionable checks energy plus conditions specific to each power type.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[System.Serializable]
public class Power {
	public string PowerName;
	public string PowerDescription;
	public string PowerSpriteName {
		get {
			return SBUtils.SpriteNameForPowerType (PowerType);
		}
	}
	public int PowerCost;
	public int Duration;
	public float Benefit;
	public string HotKey;
    public POWER_TYPE PowerType;

	[System.NonSerialized]
	private bool actionable;

	public string FormattedPowerDescription (string highlightColor = "[00FF00]") {
		string s = PowerDescription;

		// BENEFITX and BENEFIT% are tested before plain BENEFIT because BENEFIT is a prefix of
		// both; replacing it first would leave a stray X or % behind.
		if (s.Contains ("BENEFITX")) {
			s = s.Replace ("BENEFITX", highlightColor + AdjustedBenefit () + "x[-]");

		} else if (s.Contains ("BENEFIT%")) {
			s = s.Replace ("BENEFIT%", highlightColor + AdjustedBenefit () + "%[-]");
		} else {
			s = s.Replace ("BENEFIT", highlightColor + AdjustedBenefit () + "[-]");
        }
        s = SBUtils.ReplaceTokensInString(s);

        // Zero-duration powers leave DURATION untouched. Otherwise the adjusted seconds are
        // rounded to two decimals, so 33.3333 shows as 33.33.
        if (Duration != 0) {
			float seconds = AdjustedDuration ();
				
			s = s.Replace ("DURATION", highlightColor + System.Math.Round (seconds, 2) + "[-]");
		}

		return s;
	}

	public float AdjustedDuration () {
		float result = Duration;

		// These six types scale by the POWER_DURATIONS mutation benefit, so 30 seconds with a 1.5
		// benefit becomes 45; all other types keep Duration.
		switch (PowerType) {
		case POWER_TYPE.WOOHOO_JUICE:
		case POWER_TYPE.SUGAR_RUSH:
		case POWER_TYPE.WAR_SONG:
		case POWER_TYPE.HEART_BURN:
		case POWER_TYPE.BOOT_CAMP:
		case POWER_TYPE.FIRST_STRIKE:
			result *= (float)Singleton<PopulationController>.Instance.MutationBenefits[MUTATION_TYPE.POWER_DURATIONS];
			break;
		}

		return result;
	}

	public float AdjustedBenefit () {
		// The multiplier is 1 until SUPER_POWERED is unlocked; after that it equals that power's
		// Benefit from game data.
		float superPoweredMultiplier = !Singleton<DataController>.Instance.CurrentGameState.UnlockedPowers.Contains (POWER_TYPE.SUPER_POWERED) ? 1 : Singleton<DataController>.Instance.GameData.Powers.Find (i => {
			return i.PowerType == POWER_TYPE.SUPER_POWERED;
		}).Benefit;
		float result = Benefit;

		ArtifactItem ai;

		switch (PowerType) {
		case POWER_TYPE.WOOHOO_JUICE:
			ai = Singleton<DataController>.Instance.CurrentGameState.ArtifactItems.Find (i => {
				return i.ArtifactType == ARTIFACT_TYPE.JUICE_DISPENSER;
			});
			// A missing artifact only logs a warning. An activated one raises the base, so Benefit
			// 2 with the dispenser active and a 1.5 multiplier gives 2 * 1.2 * 1.5 = 3.6.
			if (ai == null) {
				// hmm... no WOOHOO JUICE
				Debug.LogWarning ("love potion ai missing");
			} else if (ai.ArtifactState == ARTIFACT_STATE.ACTIVATED) {
				result = Benefit * 1.2f;
			}
			result *= superPoweredMultiplier;
			break;
		case POWER_TYPE.BOOT_CAMP:
			ai = Singleton<DataController>.Instance.CurrentGameState.ArtifactItems.Find (i => {
				return i.ArtifactType == ARTIFACT_TYPE.KUHL_AIDE_CAULDRON;
			});
			if (ai == null) {
				// hmm... no BC
				Debug.LogWarning ("boot camp ai missing");
			} else if (ai.ArtifactState == ARTIFACT_STATE.ACTIVATED) {
				result = Benefit * 10;
			}
			result *= superPoweredMultiplier;
			break;
		case POWER_TYPE.SUGAR_RUSH:
			ai = Singleton<DataController>.Instance.CurrentGameState.ArtifactItems.Find (i => {
				return i.ArtifactType == ARTIFACT_TYPE.ROCKIN_CANDY;
			});
			if (ai == null) {
				// hmm... no SR
				Debug.LogWarning ("sugar rush ai missing");
			} else if (ai.ArtifactState == ARTIFACT_STATE.ACTIVATED) {
				result = Benefit * 2;
			}
			result *= superPoweredMultiplier;
			break;
		case POWER_TYPE.WAR_SONG:
			// Only the part above 1 is scaled: Benefit 1.5 with a multiplier of 2 gives 1 + 0.5 *
			// 2 = 2.
			result = 1 + (result - 1) * superPoweredMultiplier;
			break;
		case POWER_TYPE.HEART_BURN:
			result *= superPoweredMultiplier;
			break;
		}

		return result;
	}

	public bool Actionable (bool considerEnergy = true) {
		GameState gs = Singleton<DataController>.Instance.CurrentGameState;

		// With considerEnergy false the energy test passes. The type checks below run only after
		// it passes, so both must hold.
		actionable = !considerEnergy || gs.Energy >= PowerCost;

		if (actionable) {
			// specific power reqs
			switch (PowerType) {
			case POWER_TYPE.INSTA_BREED:
				actionable = gs.Creatures.Count < gs.PopulationLimit;
				
				break;
			case POWER_TYPE.PATCH_UP:
				// Needs a creature that is damaged but still alive; a creature at 0 HP does not
				// count.
				actionable = gs.Creatures.Find (c => c.MaxHP > c.CurrentHP && c.CurrentHP > 0) != null;
				
				break;
			case POWER_TYPE.DRAFT:
				// Requires the warfare screen with a battle panel, at least one unassigned
				// creature card, and fewer soldiers than the role limit.
				if (Singleton<GlobalUIController>.Instance.CurrentScreen == GAME_SCREEN.WARFARE_SCREEN && WarfareScreenController.Instance.BattlePanelController != null && Singleton<PopulationController>.Instance.UnassignedCreatureCardControllers.Count > 0) {
					int limit = SBUtils.CurrentPopulationLimitForRole (CREATURE_ROLE.SOLDIER);
					int soldiers = gs.Creatures.FindAll (i => {
						return i.Role == CREATURE_ROLE.SOLDIER;
					}).Count;

					if (soldiers < limit) {
						actionable = true;
					} else {
						actionable = false;
					}
				} else {
					actionable = false;
				}
				
				break;
			}
		}

		return actionable;
	}
}
