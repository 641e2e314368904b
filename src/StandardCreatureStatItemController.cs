/*
 * Shows one creature stat with a delta label comparing it against the same stat on the King (for
 * males) or the Queen (for females), tinted red, green or white. A stat the creature's role
 * doesn't use is dimmed, and that dimming carries into every tint.
 */
using UnityEngine;

public class StandardCreatureStatItemController : CreatureStatItemController {

	public UILabel DeltaLabel;
	float statAlpha = 1f;
	Color newColor = Color.white;

	public override void InitWithStat(Stat s, Creature c, bool utilizedStat) {
		base.InitWithStat(s, c, utilizedStat);
		CurrentStatLabel.transform.localScale = Vector3.one;
		statAlpha = 1f;
		// Dims to 40% only for creatures that have a role this stat doesn't serve. Unassigned
		// creatures keep full opacity.
		if (c.Role != CREATURE_ROLE.UNASSIGNED && !utilizedStat) {
			statAlpha = .4f;
		}
		DeltaLabel.alpha = StatIconSprite.alpha = CurrentStatLabel.alpha = statAlpha;
	}

	public override void UpdateStatLabel (bool pulseScale = false) {
		base.UpdateStatLabel (pulseScale);
		UpdateDeltaLabel ();
	}

	public void UpdateDeltaLabel () {
		Creature baseStatCreature = (creature.Sex == SEX.MALE)? Singleton<PopulationController>.Instance.King : Singleton<PopulationController>.Instance.Queen;
		// With no King or Queen, the labels keep their last text and color.
		if (baseStatCreature == null) {
			return;
		}
		Stat baseStat = baseStatCreature.Stats.Find(i => (i.StatType == Stat.StatType));
		
		newColor = Color.white;
		
		double baseVal = baseStat.Value;
		double newVal = Stat.Value;
		if (newVal < baseVal) {
			// ChangeAlpha carries the 0.4 dimming over to the tint.
			newColor = (statAlpha != 1f ? Constants.RED_TINT.ChangeAlpha(statAlpha) : Constants.RED_TINT);
		}
		else if (newVal > baseVal) {
			newColor = (statAlpha != 1f ? Constants.GREEN_TINT.ChangeAlpha(statAlpha) : Constants.GREEN_TINT);
		}
		else {
			newColor = (statAlpha != 1f ? Color.white.ChangeAlpha(statAlpha) : Color.white);
		}
		
		// sb is a shared builder, and setting Length to 0 empties it before reuse.
		sb.Length = 0;
		// A "+" is added when the new value is at least the base, so equal values read "+0". Lower
		// values get no prefix here.
		if (baseVal <= newVal) {
			sb.Append ("+");
		}
		if (Singleton<GlobalUIController>.Instance.DisplayStatDeltasAsPercentages) {
			// For example, with a base of 200 and a new value of 250, (1.25 − 1) × 100 = 25 gives
			// "+25%". Absolute mode gives "+50".
			sb.Append (NumberFormatting.MegaFormat(((newVal / baseVal) - 1) * 100, true));
			sb.Append ("%");
		}
		else {
			sb.Append (NumberFormatting.MegaFormat(newVal - baseVal, true));
		}
		DeltaLabel.text = sb.ToString();
		DeltaLabel.color = CurrentStatLabel.color = StatIconSprite.color = newColor;
	}

	void Update2ndRowWithBase () {
		sb.Length = 0;
		sb.Append ("(");
		sb.Append (NumberFormatting.MegaFormat(Stat.Value, true));
		sb.Append (")");
		DeltaLabel.text = sb.ToString();
	}

}
