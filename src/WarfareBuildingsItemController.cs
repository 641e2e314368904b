using UnityEngine;

/// <summary>
/// Pooled warfare screen item for one kind of conquered building: its icon, how many are held and
/// what they give.
/// </summary>
public class WarfareBuildingsItemController : PooledObject
{
	public UISprite											BuildingSprite;
	public UILabel											BuildingCountLabel;
	public UILabel											BuildingBenefitLabel;

	public WARFARE_CELL_TYPE								warfareCellType;

	public	void				InitWithWarfareCellType					(WARFARE_CELL_TYPE wct)
	{
		warfareCellType											= wct;
		BuildingSprite.spriteName								= SBUtils.SpriteNameForWarfareCellType(wct);
		UpdateBuildingCountAndBenefit();
	}

	public	void				UpdateBuildingCountAndBenefit			()
	{
		GameState g												= Singleton<DataController>.Instance.CurrentGameState;
		int count												= 0;
		double multiplier										= 1;

		switch (warfareCellType) {
		case WARFARE_CELL_TYPE.COOKIE_FACTORY:
			count												= g.CookieFactoriesConquered;
			multiplier											= g.CookieFactoryMultiplier;
			break;
		case WARFARE_CELL_TYPE.UNIVERSITY:
			count												= g.UniversitiesConquered;
			multiplier											= g.UniversityMultiplier;
			break;
		case WARFARE_CELL_TYPE.ARMORY:
			count												= g.ArmoriesConquered;
			multiplier											= g.ArmoryMultiplier;
			break;
		case WARFARE_CELL_TYPE.CANDY_MILL:
			count												= g.CandyMillsConquered;
			break;
		}

		BuildingCountLabel.text									= "x" + count;

		if (warfareCellType == WARFARE_CELL_TYPE.CANDY_MILL) {
			// Each mill makes one candy per week of game time, sooner with the IMPROVED_BUILDINGS
			// RAD, as ProductionScreenController counts it.
			float secondsPerCandy								= (604800f / count) / (1f + (float)Singleton<PopulationController>.Instance.RADBenefits[RAD_TYPE.IMPROVED_BUILDINGS]);
			BuildingBenefitLabel.text							= "1 Candy every " + SBUtils.FormatSecondsAsTimeString(secondsPerCandy);
		}
		else {
			BuildingBenefitLabel.text							= "x" + NumberFormatting.MegaFormat(multiplier, true) + " " + SBUtils.BenefitForWarfareCellType(warfareCellType, count);
		}
	}
}
