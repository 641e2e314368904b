/*
 * Refreshes the warfare panel's NGUI labels and sprites from army data that callers pass in.
 * Population is shown against the game state's soldier limit, attack power and health use
 * MegaFormat, and sprites are tinted grey when the army is empty or red when it is damaged.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class WarfareNodeController : MonoBehaviour
{
	public UILabel AttackPowerLabel;
	public UILabel ArmyHealthLabel;
	public UILabel WarfarePopulationCountLabel;
	public UILabel CurrentMapLevelLabel;
	public UILabel GeneralAutoActionTimerLabel;
	public UILabel BuildingMaterialsCountLabel;
	
	public UISprite HealthSprite;
	public UISprite GeneralToggleButtonSprite;
	
	public UISprite MaleCreatureNodeSprite;
	public UISprite FemaleCreatureNodeSprite;

	public UIButton MapLevelButton;
	public UIButton GeneralToggleButton;
	public UIButton BuildingMaterialsButton;

	public TweenScale MapLevelButtonTweenScale;

	public WarfareNodeController ()
	{

	}

	public void UpdatePopulationUI(List<Creature> soldiers){
		
		// For example, 3 soldiers with a limit of 10 shows 3/10.
		WarfarePopulationCountLabel.text = "" + soldiers.Count + "/" + Singleton<DataController>.Instance.CurrentGameState.SoldierPopulationLimit;

		// An empty army greys both creature node sprites, and any soldier restores them to white.
		if(soldiers.Count == 0){
			MaleCreatureNodeSprite.color = FemaleCreatureNodeSprite.color = Constants.MID_GREY_TINT;
		} else {
			MaleCreatureNodeSprite.color = FemaleCreatureNodeSprite.color = Color.white;
		}

	}

	public void UpdateArmyAttackPowerUI(double attackPower){
		AttackPowerLabel.text = NumberFormatting.MegaFormat(attackPower, true);
	}

	public void UpdateArmyHealthUI(double currentHP, double maxHP){
		ArmyHealthLabel.text = NumberFormatting.MegaFormat(currentHP, true);
		// Health at or above the maximum tints the label and sprite white. Any shortfall, such as
		// 80 of 100, tints both red.
		HealthSprite.color = ArmyHealthLabel.color = !(currentHP < maxHP) ? Color.white : Constants.RED_TINT;
	}
}
