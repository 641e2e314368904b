using System.Text;
using UnityEngine;

/// <summary>
/// Base of the stat rows on creature cards: the stat's icon and current value. Subclasses add
/// their own labels after the base versions have run.
/// </summary>
public class CreatureStatItemController : PooledObject {

	public UILabel CurrentStatLabel;
	public UISprite StatIconSprite;
	public TweenScale StatLabelTweenScale;

	public Stat Stat;

	protected Creature creature;
	protected StringBuilder sb = new StringBuilder();

	public virtual void InitWithStat(Stat s, Creature c, bool utilizedStat) {
		Stat = s;
		creature = c;
		StatIconSprite.spriteName = s.StatIconName;
		UpdateStatLabel();
	}

	/// <summary>
	/// A pulse briefly enlarges the value, as when the stat grows on a level up.
	/// </summary>
	public virtual void UpdateStatLabel(bool pulseScale = false) {
		CurrentStatLabel.text = NumberFormatting.MegaFormat(Stat.Value, true);
		if (pulseScale) {
			StatLabelTweenScale.from = new Vector3(1.3f, 1.3f, 1f);
			StatLabelTweenScale.to = Vector3.one;
			StatLabelTweenScale.ResetToBeginning();
			StatLabelTweenScale.PlayForward();
		}
	}
}
