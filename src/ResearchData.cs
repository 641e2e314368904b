/*
 * Game-data definition of a research node and the text shown to the player. It links lazily to the
 * saved ResearchItem with the same ResearchID and to the ResearchTier that contains it.
 * Description builds marked-up text from the reward type, the benefit and the completed count,
 * using BenefitFormatted for the numbers. POWER rewards instead show the granted power's formatted
 * description and its energy cost.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Text;

[System.Serializable]
public class ResearchData {
	public ObscuredFloat Benefit = 1.0f;
	[System.NonSerialized]
	ResearchItem _ri;
	[System.NonSerialized]
	ResearchTier _tier;

	/// <summary>
	/// Every Description call reuses this builder and clears it first, so two calls must not
	/// overlap; each caller receives its own string from ToString.
	/// </summary>
	StringBuilder sb = new StringBuilder ();

	public string ResearchID;
	public string ResearchName;

	public RESEARCH_REWARD_TYPE ResearchTypeReward;
	public POWER_TYPE PowerGranted;

	[HideInInspector]
	public ResearchItem ResearchItem {
		get {
			if (_ri == null) {
				// Find takes the first saved item with this ResearchID. If none exists the result
				// is null, and the lookup repeats on the next read.
				_ri = Singleton<DataController>.Instance.CurrentGameState.ResearchItems.Find (i => {
					return i.ResearchID == ResearchID;
				});
			}
			return _ri;
		}
		set {
			_ri = value;
		}
	}

	[HideInInspector]
	public ResearchTier ResearchTier {
		get {
			// Searches every tier of every tree without stopping, so if an ID appears twice the
			// last tier found is cached.
			if (_tier == null) {
				foreach (ResearchTree rt in Singleton<DataController>.Instance.GameData.ResearchTrees) {
					foreach (ResearchTier tier in rt.ResearchTiers) {
						foreach (ResearchData data in tier.ResearchData) {
							if (data.ResearchID == ResearchID) {
								_tier = tier;
							}
						}
					}
				}
			}
			return _tier;
		}
	}
	#region description

	public string Description (bool extendedDescription = true) {
		sb.Length = 0;
	
		switch (ResearchTypeReward) {
		case RESEARCH_REWARD_TYPE.COOKIE_PRODUCTION:
		case RESEARCH_REWARD_TYPE.CANDY_PRODUCTION:
		case RESEARCH_REWARD_TYPE.CHEESE_PRODUCTION:
		case RESEARCH_REWARD_TYPE.ATTACK_POWER:
		case RESEARCH_REWARD_TYPE.FASTER_RESEARCH:
		case RESEARCH_REWARD_TYPE.ENERGY_REGEN_RATE:
		case RESEARCH_REWARD_TYPE.ENERGY_STORE:
		case RESEARCH_REWARD_TYPE.HP_INCREASE:
		case RESEARCH_REWARD_TYPE.ATTACK_SPEED:
		case RESEARCH_REWARD_TYPE.XP_GAIN:
		case RESEARCH_REWARD_TYPE.BREED_SPEED:
		case RESEARCH_REWARD_TYPE.INSPIRE:
			{
				// Reward types with no phrase below, such as CANDY_PRODUCTION and
				// CHEESE_PRODUCTION, reach the inner default, which logs a warning and leaves
				// descr empty.
				string descr = string.Empty;

				switch (ResearchTypeReward) {
				case RESEARCH_REWARD_TYPE.COOKIE_PRODUCTION:
					descr = "how many cookies your " + Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName + " bake per second";
					break;
				case RESEARCH_REWARD_TYPE.ATTACK_POWER:
					descr = "army strength";
					break;
				case RESEARCH_REWARD_TYPE.HP_INCREASE:
					descr = "the maximum health of your army";
					break;
				case RESEARCH_REWARD_TYPE.FASTER_RESEARCH:
					descr = "the research output of your " + Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName;
					break;
				case RESEARCH_REWARD_TYPE.ENERGY_STORE:
					descr = "the amount of Energy you can store";
					break;
				case RESEARCH_REWARD_TYPE.ENERGY_REGEN_RATE:
					descr = "how quickly Energy regenerates";
					break;
				case RESEARCH_REWARD_TYPE.ATTACK_SPEED:
					descr = "how fast your army attacks";
					break;
				case RESEARCH_REWARD_TYPE.XP_GAIN:
					descr = "the amount of XP your " + Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName + " get per second";
					break;
				case RESEARCH_REWARD_TYPE.BREED_SPEED:
					descr = "how long it takes your " + Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName + " to breed";
					break;
				case RESEARCH_REWARD_TYPE.INSPIRE:
					// The chance shown is Benefit / 5 per thousand, so a Benefit of 5 reads as
					// 1/1000.
					descr = "Taps on the Cookie Factory grant [00FF00]5[-] seconds of production and a [00FF00]" + Benefit / 5f + "/1000[-] chance at finding a [00FF00]Candy[-]. Costs [0C98D4]1 Energy[-] per tap.";
					break;
				default:
					Debug.LogWarning ("ooooops!");
					break;
				}

				if (extendedDescription) {
					sb.Append ("[00FF00]");
					sb.Append (ResearchName);
					sb.Append ("[-]: ");
				}

				// BREED_SPEED reads Reduce and every other type reads Increase. INSPIRE gets no
				// verb because its descr is already a full sentence.
				switch (ResearchTypeReward) {
				case RESEARCH_REWARD_TYPE.BREED_SPEED:
					sb.Append ("Reduce ");
					break;
				case RESEARCH_REWARD_TYPE.INSPIRE:
					break;
				default:
					sb.Append ("Increase ");
					break;
				}

				sb.Append (descr);

				// INSPIRE skips the "by" clause because its sentence already states the amounts.
				if (ResearchTypeReward != RESEARCH_REWARD_TYPE.INSPIRE) {
					sb.Append (" by ");
					sb.Append (BenefitFormatted (1));
					sb.Append (".");
				}

				// Depends on a saved ResearchItem existing for this ResearchID. A count of 0 adds
				// the repeat note, a count above 1 adds the current-total line, and any count
				// above 0 adds the next level in parentheses. At a count of 1 only the next level
				// is shown, because the base line already equals one completion.
				if (ResearchItem.CompletedCount == 0) {

					if (extendedDescription) {
						sb.Append ("\nCan be researched multiple times.");
					}
				} 
				if (ResearchItem.CompletedCount > 1) {
					if (extendedDescription) {
						sb.Append ("\nx");
						sb.Append (ResearchItem.CompletedCount);
						sb.Append (" = ");
						// With the default doubling formula, Benefit 1.5 and a count of 3, this
						// reads x3 = 6x.
						sb.Append (BenefitFormatted (ResearchItem.CompletedCount));
						if (ResearchTypeReward == RESEARCH_REWARD_TYPE.INSPIRE) {
							sb.Append (", ");
							sb.Append ("[00FF00]");
							sb.Append ((Benefit / 5f) * ResearchItem.CompletedCount);
							sb.Append ("/1000[-]");
						}
					}
				}

				if (ResearchItem.CompletedCount > 0) {
					if (extendedDescription) {
						sb.Append ("\n(x");
						sb.Append (ResearchItem.CompletedCount + 1);
						sb.Append (" = ");
						sb.Append (BenefitFormatted (ResearchItem.CompletedCount + 1));
						if (ResearchTypeReward == RESEARCH_REWARD_TYPE.INSPIRE) {
							sb.Append (", ");
							sb.Append ("[00FF00]");
							sb.Append ((Benefit / 5f) * (ResearchItem.CompletedCount + 1));
							sb.Append ("/1000[-]");
						}
						sb.Append (")");
					}
				}
			}
			break;
		case RESEARCH_REWARD_TYPE.POWER:
			// If DataController or its GameData is missing, nothing is appended and the method
			// returns an empty string.
			if (Singleton<DataController>.Instance != null && Singleton<DataController>.Instance.GameData != null) {

				Power p = Singleton<DataController>.Instance.GameData.Powers.Find (i => {
					return i.PowerType == PowerGranted;
				});

				if (extendedDescription) {
					sb.Append ("[00FF00]");
					sb.Append ("Power: ");
					sb.Append (p.PowerName);
					sb.Append ("[-]\n");
				}

				sb.Append (p.FormattedPowerDescription ());

				// The energy cost line is left out for free powers.
				if (p.PowerCost > 0) {
					sb.Append ("\nEnergy cost to use: ");
					sb.Append ("[0C98D4]");
					sb.Append (p.PowerCost);
					sb.Append ("[-]");
				}

			}
			break;
		default:
			Debug.LogWarning ("unknown reward type > description." + ResearchTypeReward);
			break;
		}
		return sb.ToString ();
	}
	#endregion

	public string BenefitFormatted (int stacks, string textColorString = "[00FF00]") {
		float display;

		switch (ResearchTypeReward) {
		//"Decrease time to breed by "
		case RESEARCH_REWARD_TYPE.BREED_SPEED:
			// The reduction compounds: Benefit 0.1 over 2 stacks gives (1 - 0.9^2) * 100 = 19,
			// shown as -19%.
			display = (1 - Mathf.Pow (1 - (float)Benefit, stacks)) * 100;
			// MegaFormat receives a second argument of false only when more than one stack is
			// shown.
			return textColorString + "-" + (stacks <= 1 ? NumberFormatting.MegaFormat (display) : NumberFormatting.MegaFormat (display, false)) + "%[-]";
		//"Increase Energy regen rate by "	
		case RESEARCH_REWARD_TYPE.ENERGY_REGEN_RATE:
			// Linear: Benefit 0.05 over 3 stacks gives 15, shown as +15%.
			display = (float)Benefit * stacks * 100;
			return textColorString + "+" + (stacks <= 1 ? NumberFormatting.MegaFormat (display) : NumberFormatting.MegaFormat (display, false)) + "%[-]";
		// "Increase Energy store by "
		case RESEARCH_REWARD_TYPE.ENERGY_STORE:
			// Shown as a raw added amount without a percent sign, so Benefit 10 over 2 stacks
			// gives +20.
			display = (float)Benefit * stacks;
			return textColorString + "+" + NumberFormatting.MegaFormat (display) + "[-]";

		// display in seconds.	
		case RESEARCH_REWARD_TYPE.INSPIRE:
			display = (float)Benefit * stacks;
			return textColorString + "+" + NumberFormatting.MegaFormat (display) + "s[-]";

		default:
			// Each extra stack doubles the multiplier: Benefit 1.5 gives 1.5x, 3x and 6x for 1, 2
			// and 3 stacks.
			display = Mathf.Pow (2f, (stacks - 1)) * (float)Benefit;

			return textColorString + NumberFormatting.MegaFormat (display) + "x[-]";

		}
	}
}
