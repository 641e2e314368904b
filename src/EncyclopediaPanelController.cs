/*
 * Builds the encyclopedia list from scratch each time the panel resets. It returns every pooled
 * row under the table to its pool, then for each section in a fixed order adds a header and, if
 * that section is expanded, its entries. Whether a section is expanded is an int player pref on
 * the current GameState: 1 means shown, and a missing pref also counts as shown. Headers receive
 * this controller and call SectionHeaderToggled, which flips the pref, rebuilds the whole list and
 * lays it out again without scrolling back to the top. Some entries, and the whole Meta Evolution
 * section, depend on which dialog sequences are finished. Research and power entries are generated
 * from game data rather than written out by hand.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// g is assigned only in ResetState, so ResetState has to run before SectionHeaderToggled or any
/// Add method, or they will dereference a null g.
/// </summary>
public class EncyclopediaPanelController : CloseablePanel {

	/// <summary>
	/// Header and item prefabs are never instantiated directly; each row is taken from the pool
	/// with GetPooledInstance and parented under EncyclopediaItemsTable.
	/// </summary>
	public EncyclopediaHeaderController EncyclopediaHeaderControllerPrefab;
	public EncyclopediaItemController EncyclopediaItemControllerPrefab;

	/// <summary>
	/// Every PooledObject beneath this table is returned to its pool on each rebuild, and its
	/// ancestor UIScrollView is reset when the panel opens.
	/// </summary>
	public UITable EncyclopediaItemsTable;

	/// <summary>
	/// Cached reference to the current game state, used for the section prefs and the dialog checks
	/// that gate entries.
	/// </summary>
	private GameState g;



	// MARK: - code for panel states

	protected override void ResetState () {
		base.ResetState ();
				
		// Read again on every reset so the list follows whichever GameState is current now, for
		// example after a save import has replaced it.
		g = DataController.Instance.CurrentGameState;
				
		ReAddTableContents ();
		// Passing true scrolls back to the top when the panel opens; the toggle path passes false
		// so the reader keeps their place.
		StartCoroutine( FixTable(true) );
	}	
	
	private void ReAddTableContents () {
		// includeInactive is true, so rows that are already inactive are collected as well. The
		// array is a snapshot, so returning rows while looping over it does not disturb the loop.
		PooledObject[] result = EncyclopediaItemsTable.GetComponentsInChildren<PooledObject>(true);
		foreach (var po in result) {
			po.ReturnToPool();
		}

		// Rows are added under the table in the order of these calls, so moving a call moves where
		// that section's header and items are created.
		AddBreedingItems ();
		
		AddMutationItems ();

		// Meta Evolutions don't start until after this dialog
		if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.FIRST_META_EVOLUTION)) {

			// Until FIRST_META_EVOLUTION has been seen, neither the header nor the items of this section are
			// added, so it cannot be toggled before then.
			AddMetaEvolutionItems ();
			
		}

		AddProductionItems ();
		
		AddWarfareItems ();
		
		AddResearchItems ();
		
		AddPowersItems ();
		
		AddPotionItems ();
		
		AddGodItems ();
	}
	
	/// <summary>
	/// All the work happens before the first yield. StartCoroutine therefore runs both steps at
	/// once, within the same frame as the caller.
	/// </summary>
	private IEnumerator FixTable (bool resetPosition) {
		
		// Lays out the rows that ReAddTableContents has just created under the table.
		EncyclopediaItemsTable.Reposition ();

		if (resetPosition) {
			// Searches the table and its ancestors. The table has to sit inside a UIScrollView, or
			// scrollView is null and the next line throws.
			UIScrollView scrollView = EncyclopediaItemsTable.GetComponentInParent<UIScrollView>();
			scrollView.ResetPosition ();
		}
		yield break;
	}
	

	
	// MARK: - add chunks of items to the scroll view
	
	private void AddBreedingItems () {
		AddHeaderToTable (ENCYCLOPEDIA_CLASS.BREEDING);
		// The default of 1 makes a section with no stored pref start expanded. Any stored value
		// other than 1 counts as collapsed.
		bool showing = g.GetIntPlayerPref(UserPrefKeyForSection(ENCYCLOPEDIA_CLASS.BREEDING), 1) == 1;
		if (showing) {
			// GUI1 is also the default for the atlas parameter, so passing it here gives the same
			// result as leaving it out.
			AddItemToTable ("Stats", "stats", "Improving Derp stats is the core mechanic of the game. Each Derp has 4 stats: Strength, Vitality, Intelligence and Agility.\n\nStat values are randomized when the Derp spawns, by default +1 to -1 on top of the King/Queen max/min stat values. Various effects in the game can change that +/- 1 amount.\n\nBy replacing your King / Queen with offspring who have better stats (colored green if they're higher, red if lower) you can breed ever stronger Derps.", ATLAS_TYPE.GUI1);
			AddItemToTable ("King / Queen", "CrownIcon", "If one of the offspring Derps has better stats than the current leader set it to be the new leader. Offspring will then be more likely to have better stats.");
			AddItemToTable (SBUtils.StatNameForStatType(STAT_TYPE.STRENGTH), SBUtils.SpriteNameForStatType(STAT_TYPE.STRENGTH), SBUtils.StatDescriptionForStatType(STAT_TYPE.STRENGTH), ATLAS_TYPE.GUI1);
			AddItemToTable (SBUtils.StatNameForStatType(STAT_TYPE.VITALITY), SBUtils.SpriteNameForStatType(STAT_TYPE.VITALITY), SBUtils.StatDescriptionForStatType(STAT_TYPE.VITALITY), ATLAS_TYPE.GUI1);
			AddItemToTable (SBUtils.StatNameForStatType(STAT_TYPE.INTELLIGENCE), SBUtils.SpriteNameForStatType(STAT_TYPE.INTELLIGENCE), SBUtils.StatDescriptionForStatType(STAT_TYPE.INTELLIGENCE), ATLAS_TYPE.GUI1);
			AddItemToTable (SBUtils.StatNameForStatType(STAT_TYPE.AGILITY), SBUtils.SpriteNameForStatType(STAT_TYPE.AGILITY), SBUtils.StatDescriptionForStatType(STAT_TYPE.AGILITY), ATLAS_TYPE.GUI1);

			AddItemToTable ("XP and Leveling", "Shield Icon", "Derps gain XP automatically over time. When they get enough XP they'll 'level up' which will increase their stats by the current 'level up stat bonus' shown on the breeding screen. Higher stats mean Derps bake faster, hit harder, research quicker etc.");
			
			// use the having seen dialog 5 to determine whether to show this item. Otherwise it's just confusing with so few Derps
			if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.SACRIFICE_INTRO)) {
				// Gated on SACRIFICE_INTRO, so this entry stays hidden early in the game while there are
				// few Derps.
				AddItemToTable ("Sacrifice", "Skull", "Free up population space by killing off your Derps! Each time you sacrifice a Derp you'll gain some Energy, more if they're higher level.");
			}

		}		
	}
	
	private void AddMutationItems () {
		AddHeaderToTable (ENCYCLOPEDIA_CLASS.EVOLUTION);
		bool showing = g.GetIntPlayerPref(UserPrefKeyForSection(ENCYCLOPEDIA_CLASS.EVOLUTION), 1) == 1;
		if (showing) {
			// Square-bracket codes such as [FF4444] and [-] stay in the text; AddItemToTable runs
			// every description through SBUtils.ReplaceTokensInString before showing it.
			AddItemToTable ("Evolution", "dna strand", "Evolving to ever more powerful Species is the ultimate aim of the game. Evolving to a new species grants a higher stat multiplier on breeding range and level up bonuses. When you evolve some game progress is [FF4444]reset[-], like warfare map level, Derp stats, all production and population limits. Mutation Points, Artifacts, Slurpies and Potions all stick through Evolutions and you can re-earn the same MP's (but faster) so over time you stack up more Mutations and much stronger breeding ability.");
			AddItemToTable ("Mutation Points", "ColorBubbles", "Mutation Points are earned by completing goals on the production, warfare and research screens. These can be spent on Mutations that boost aspects of the game like increased breeding stat range. Stacking one Mutation gets progressively more expensive, MP costs for the first 10 stacks are: 1, 2, 3, 5, 7, 9, 12, 15, 18, 22.");
		}		
	}
	
	private void AddMetaEvolutionItems () {
		AddHeaderToTable (ENCYCLOPEDIA_CLASS.METAEVOLUTION);
		bool showing = g.GetIntPlayerPref(UserPrefKeyForSection(ENCYCLOPEDIA_CLASS.METAEVOLUTION), 1) == 1;
		if (showing) {
			// Reached only from the dialog-gated call in ReAddTableContents, so this section's
			// pref can exist only after that dialog.
			AddItemToTable ("Meta Evolution", "RAD Point", "Meta Evolution unlocks when you complete the evolution requirements for the first Species of the next world. When you Meta Evolve you transition to a new world, with a unique debuff and you gain [00FF00]RAD Points[-] to spend on [00FF00]Reality Alignment Devices[-] (RADs).\n\nMeta Evolution resets everything that a normal Evolution does AND Mutations, Warfare buildings and Cookie Upgrades. Slurpies, Potions, Candies, Achievements and God Upgrades are all kept. By Meta Evolving multiple times you can unlock more worlds and, eventually, reach the [00FF00]Ultimate Evolution[-]!");
			AddItemToTable ("RAD Points", "RAD Point", "RAD Points are earned from Meta Evolutions. These can be spent on powerful permanent bonuses like increased Time Warp duration or free Mutation Points.\n\nYou can change RADs at any time by opening up the RADs screen - there's a button in the breeding screen Derps menu to access it.");
			AddItemToTable ("Worlds", "RAD Point", "Higher level worlds are much more challenging - they have unique debuffs that change game mechanics like increased breeding time. Use RADs and Mutations to counter their effects and save some potions for the early part of each Meta Evolution to speed through it!");
		}		
	}
	
	private void AddProductionItems () {
		AddHeaderToTable (ENCYCLOPEDIA_CLASS.PRODUCTION);
		bool showing = g.GetIntPlayerPref(UserPrefKeyForSection(ENCYCLOPEDIA_CLASS.PRODUCTION), 1) == 1;
		if (showing) {
			AddItemToTable ("Cookies", "Awesome Biscuit", "Derps [00FF00]LOVE[-] Cookies. They even use them for trading. Bake as many as you can then use them to upgrade population limits so you can have more Derps breeding, fighting, researching, etc.");
			AddItemToTable ("Population Upgrading", "gold plus", "By spending Cookies (or later, Slurpies) you can upgrade population limits. There's a total population limit that includes the King and Queen and all other Derps, Idle or not, as well as limits for how many Derps can work each of the jobs.\n\nTo upgrade the population limits use the circle buttons across the top of the screen then hit the + buttons to buy more population space.");
			// An empty sprite name is passed, so this row's sprite shows no named sprite from the
			// GUI1 atlas.
			AddItemToTable ("Cookie Upgrades", string.Empty, "Cookies can be traded for [GREEN]Megawaves[-], [GREEN]Slice Nukers[-] and [GREEN]Kafinators[-], these upgrades stick through evolutions but reset on switching Worlds. Once you buy enough of them they can be [GREEN]Prestiged[-].");
			AddItemToTable ("Megawaves", "microwave", "These boost Cookie Production - the more you have the faster your Derps will make Cookies.");
			AddItemToTable ("Slice Nukers", "toaster", "Mmmm toast. An army marches on its stomach (sometimes literally in the case of your creatures), Slice Nukers help boost your Army to be stronger and have more health.");
			AddItemToTable ("Kafinators", "coffee pot", "Your Researchers can't get out of their little nesting holes in the morning without at least a pot of this miracle liquid. Buying more of these boosts Research output.");
			AddItemToTable ("Upgrade Prestiging", string.Empty, "If you buy enough Cookie Upgrades you can choose to Prestige them to [RED]destroy[-] all of the current ones in order to start making [GREEN]upgraded versions[-]. Prestiging tends to be a short term loss for a longer term huge gain.");
			AddItemToTable ("Chrono Candy", "candy", "Chrono Candy can be produced by Candy Mills found on battle maps or by unlocking the Inspire research and tapping on the Cookie Factory. Candies can then be used to play Chrono Candy Crunch to stack up Time Warping.");
		}		
	}
	
	private void AddWarfareItems () {
		AddHeaderToTable (ENCYCLOPEDIA_CLASS.WARFARE);
		bool showing = g.GetIntPlayerPref(UserPrefKeyForSection(ENCYCLOPEDIA_CLASS.WARFARE), 1) == 1;
		if (showing) {
			AddItemToTable ("Scouting", "spyglass", "Scout tiles by adding soldiers to your army then just tap on an unrevealed tile. Scouting speed is increased by having a larger army.");
			AddItemToTable ("Battle", "Sword", "When you tap on a revealed tile your army will fight the enemy army. Attack speed is related to how fast your soldiers are compared to the enemy. The battle is over when you win or lose or, if you want to, you can retreat to fight another day!");
			AddItemToTable ("Conquering Tiles", "Blob Pointy Hex", "If you win a battle then you conquer that tile. Some tiles have special buildings on them that will grant permanent bonuses to production, research, etc. When you conquer a tile you'll also have a chance to find random loot like Cookies, Potions, Building Materials or super-rare Artifacts!");
			AddItemToTable ("Cookie Factory", "cookie factory", "Cookie Factories each add 10% to Cookie production.");
			AddItemToTable ("Armory", "armory icon", "Each Armory adds 10% to Army HP and Attack Power.");
			AddItemToTable ("University", "university", "Each University adds 10% to how much Research is generated per second.");
			AddItemToTable ("Candy Mill", "candy mill", "Each Mill creates 1 Candy per week of game time. Capturing multiple Mills decreases the time needed for each Candy.");
			AddItemToTable ("Building Materials", "wood boards", "Materials can be used to make any building you like. You can also break down buildings you own to make more materials to build ones you want.");
		}		
	}
	
	private void AddResearchItems () {
		AddHeaderToTable (ENCYCLOPEDIA_CLASS.RESEARCH);
		bool showing = g.GetIntPlayerPref(UserPrefKeyForSection(ENCYCLOPEDIA_CLASS.RESEARCH), 1) == 1;
		if (showing) {
			AddItemToTable ("About", "lightbulb", "There are oodles of different Powers and Buffs to be unlocked. Research is split into two [GREEN]trees[-] - Active and Idle -  each of which have several [GREEN]tiers[-]. To unlock higher tiers of a tree you need to invest Research Points (RP) into that tree. Some researches can be researched multiple times ... but the cost for adding stacks gets progressively more expensive. These are the RP costs for the first 10 stacks: 1, 2, 3, 4, 6, 8, 10, 12, 15, 18.");
			// One entry per research that grants a buff; researches whose reward is POWER_UNLOCKED grant a
			// Power and are listed under Powers instead.
			foreach (var rt in DataController.Instance.GameData.ResearchTrees) {
				// Walks tree, then tier, then research in the order GameData stores them. Two
				// researches with the same name would both be listed.
				foreach (var tier in rt.ResearchTiers) {
					foreach (var rd in tier.ResearchData) {
						if (rd.ResearchTypeReward != RESEARCH_REWARD_TYPE.POWER_UNLOCKED) {
							// The sprite is chosen by reward type, so researches that share a
							// reward type share an icon.
							AddItemToTable (rd.ResearchName, SBUtils.SpriteNameForResearchType(rd.ResearchTypeReward), rd.Description(false), ATLAS_TYPE.GUI1);
						}
					}
				}
			}
		}		
	}
	
	private void AddPowersItems () {
		AddHeaderToTable (ENCYCLOPEDIA_CLASS.POWERS);
		bool showing = g.GetIntPlayerPref(UserPrefKeyForSection(ENCYCLOPEDIA_CLASS.POWERS), 1) == 1;
		if (showing) {
			AddItemToTable ("Energy", "Blue Bolt", "Energy slowly recharges over time or can be gained by sacrificing Derps. Energy is consumed by triggering Powers. By researching upgrades you can unlock new Powers.");
			// Walks the same trees as AddResearchItems, so each research lands in exactly one of
			// the two sections. Two POWER_UNLOCKED researches that grant the same power would list
			// that power twice.
			foreach (var rt in DataController.Instance.GameData.ResearchTrees) {
				foreach (var tier in rt.ResearchTiers) {
					foreach (var rd in tier.ResearchData) {
						if (rd.ResearchTypeReward == RESEARCH_REWARD_TYPE.POWER_UNLOCKED) {
							// Find returns null when no Power matches PowerGranted, and the next
							// line then throws, so every research with a POWER_UNLOCKED reward needs a
							// matching Power in GameData.Powers.
							Power p = DataController.Instance.GameData.Powers.Find ( delegate(Power x) {
								return x.PowerType == rd.PowerGranted;
							});
							string description = p.FormattedPowerDescription("[00FF00]");
							// For ANGEL and GENERAL, an explanation of their two modes is appended
							// after the formatted text from the Power data.
							if (p.PowerType == POWER_TYPE.ANGEL) {
								description += " Angel has two active modes - she can either promote the best net % gain Derps OR promote only Derps that have all positive stat gains over the current leader.";
							} else if (p.PowerType == POWER_TYPE.GENERAL) {
								description += " General has two active modes: In Cautious mode Tunda will wait for Derps to heal, not attack anything that might be a challenge and will scout to find the easiest tiles before attacking anything. In Aggressive mode Tunda will attack before scouting, always attack the hardest scouted target and never wait for your army to heal up after battle.";
							}
							AddItemToTable (p.PowerName, p.PowerSpriteName, description, ATLAS_TYPE.GUI1);
						}
					}
				}
			}
			// Time Warp is hand-written and always comes after the generated power rows.
			AddItemToTable ("Time Warp", "Clock", "When you close the game and return Time Warp will apply all that time you've been away *really fast* to the game as it's running. You can still use Powers and breed better Derps while it's active, try to make the most of it!");
		}
	}
	
	private void AddPotionItems () {
		AddHeaderToTable (ENCYCLOPEDIA_CLASS.POTIONS);
		bool showing = g.GetIntPlayerPref(UserPrefKeyForSection(ENCYCLOPEDIA_CLASS.POTIONS), 1) == 1;
		if (showing) {
			AddItemToTable ("About", "potions", "Potions are rare rewards when conquering enemy territory in battle. They persist through evolutions but get consumed on use. Each do powerful instant effects. Additional potions can be purchased in the Slurpy Shop!");
			// Each Find returns null when no shop item has that IAPID, and the next line then
			// throws on sid.ItemName. All five shop items must therefore exist in
			// GameData.ShopItems. The literal is cast so the comparison is between
			// ObscuredStrings.
			ShopItemData sid = DataController.Instance.GameData.ShopItems.Find( delegate(ShopItemData i) { return i.IAPID == (ObscuredString)"com.norlafen.slurpyderpy.energypotions"; } );
			// The sprite names are fixed strings here rather than values from the shop data. Only
			// the name and description come from ShopItemData.
			AddItemToTable (sid.ItemName, "potion energy", sid.Description + "\n");
			sid = DataController.Instance.GameData.ShopItems.Find( delegate(ShopItemData i) { return i.IAPID == (ObscuredString)"com.norlafen.slurpyderpy.breedingpotions"; } );
			AddItemToTable (sid.ItemName, "potion breeding", sid.Description + "\n");
			sid = DataController.Instance.GameData.ShopItems.Find( delegate(ShopItemData i) { return i.IAPID == (ObscuredString)"com.norlafen.slurpyderpy.hotminutepotions"; } );
			AddItemToTable (sid.ItemName, "potion hot minute", sid.Description + "\n");
			sid = DataController.Instance.GameData.ShopItems.Find( delegate(ShopItemData i) { return i.IAPID == (ObscuredString)"com.norlafen.slurpyderpy.farsightpotions"; } );
			AddItemToTable (sid.ItemName, "potion farsight", sid.Description + "\n");
			sid = DataController.Instance.GameData.ShopItems.Find( delegate(ShopItemData i) { return i.IAPID == (ObscuredString)"com.norlafen.slurpyderpy.timewarppotions"; } );
			AddItemToTable (sid.ItemName, "potion timewarp", sid.Description + "\n");
		}
	}
	
	private void AddGodItems () {
		AddHeaderToTable (ENCYCLOPEDIA_CLASS.GODS);
		bool showing = g.GetIntPlayerPref(UserPrefKeyForSection(ENCYCLOPEDIA_CLASS.GODS), 1) == 1;
		if (showing) {
			// A null sprite name is passed, so this row shows no named sprite.
			AddItemToTable ("About", null, "All alone for centuries the Derps started to conjure Gods to fill their dull existence ... and the Gods answered, blessing them with new abilities and purposes in life.");
			// Vita is always listed while the section is expanded. The god rows use the GODS
			// atlas, not the GUI1 default.
			AddItemToTable ("Vita", "Vita-head", "The first God to be created as a way for those very early derps to feel loved and wanted. She sees no flaws and loves all Derps equally. Everyone loves Vita. She gave us our first stat, Vitality. Finally, something to live for!", ATLAS_TYPE.GODS);
			// Each God after Vita only appears once the story dialog that brings it in has been
			// seen.
			if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.LEADERING_INTRO)) {
				AddItemToTable ("Fortua", "Fortua-head", "Turns out, Vitality alone makes for truly stupid Derps. Fortua, who thinks no Derp is ever smart enough, tries to add in a little smarts to the mix and granted the Derps Intelligence!", ATLAS_TYPE.GODS);
			}
			// Loko is gated on the same SACRIFICE_INTRO dialog as the Sacrifice entry in the
			// Breeding section, so the two appear together.
			if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.SACRIFICE_INTRO)) {
				AddItemToTable ("Loko", "Loko-head", "The Derps were loved, amped up on war, tempered back down with Intelligence and then finally we just needed a little crazy. That’s right: To maintain an edge, an unpredictability the Derps created Loko. He gave the Derps their final stat, Agility.", ATLAS_TYPE.GODS);
			}
			if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.WARFARE_INTRO)) {
				AddItemToTable ("Tunda", "Tunda-head", "Tunda’s sole goal is to take that mushy Derp exterior and turn them into fighting machines. He gave the Derps Strength … something worth fighting for.", ATLAS_TYPE.GODS);
			}
			if (g.DialogsFinished.Contains((int)DIALOG_SEQUENCE.ENEMY_BASE_REVEALED)) {
				AddItemToTable ("Bob", "Bob-head", "Eventually the happy lives of the Derps started to show flaws, another emotion personified came into being: anger! Bob populates his armies with the Derps you sacrifice, ready for their vengeance!", ATLAS_TYPE.GODS);
			}
		}
	}



	
	// MARK: - add items to table

	private void AddHeaderToTable (ENCYCLOPEDIA_CLASS c) {
		EncyclopediaHeaderController controller;
		// The header is pulled from the pool and parented under the table, like the item rows.
		controller = EncyclopediaHeaderControllerPrefab.GetPooledInstance <EncyclopediaHeaderController>(EncyclopediaItemsTable.transform);
		// The same pref the section's Add method reads, so the header's shown state always matches
		// whether its items were added in this pass.
		bool showing = g.GetIntPlayerPref(UserPrefKeyForSection(c), 1) == 1;
		// The header gets this controller so it can call SectionHeaderToggled with its own class
		// when tapped.
		controller.InitWithClass (c, TitleForSection(c), showing, this);
	}
	
	/// <summary>
	/// A pooled row is filled in place, and its background is then resized to fit the text. Fields
	/// left over from a previous use are overwritten, except that a null or empty spriteName just
	/// clears the sprite.
	/// </summary>
	private void AddItemToTable (string title, string spriteName, string description, ATLAS_TYPE atlas = ATLAS_TYPE.GUI1) {
		EncyclopediaItemController controller;
		controller = EncyclopediaItemControllerPrefab.GetPooledInstance <EncyclopediaItemController>(EncyclopediaItemsTable.transform);
		controller.ItemTitle.text = title;
		controller.ItemSprite.spriteName = spriteName;
		// The atlas is resolved for each row, because the same UISprite may show GUI1 art in one
		// use and GODS art in the next.
		controller.ItemSprite.atlas = GlobalUIController.Instance.UIAtlasForAtlasType(atlas);
		// Tokens are replaced before the anchors update, so the size measured below is that of the
		// final displayed text.
		controller.ItemDescription.text = SBUtils.ReplaceTokensInString(description);
		// Refreshed after the text is set, so the background height reflects this row's
		// description and not a previous one from the pool.
		controller.CellBGSprite.ResetAndUpdateAnchors();
		// The check happens once. If the background is still 144 or less after the extra newline,
		// nothing more is tried.
		if (controller.CellBGSprite.height <= 144) {
			// NGUI _still_ refuses to resize the background sprite to accomodate 3 lines of text
			// adding a newline to make it 4 lines seems to force the rect to resize properly ¯\_(ツ)_/¯
			controller.ItemDescription.text = controller.ItemDescription.text + "\n";
			controller.CellBGSprite.ResetAndUpdateAnchors();
		}
		// The shadow anchors are refreshed last, after any second background refresh.
		controller.CellShadowSprite.ResetAndUpdateAnchors();
	}
	
	/// <summary>
	/// Flips only the pref and rebuilds every row. With no stored pref, the read gives 1, so the
	/// first toggle writes 0 and collapses the section. The next toggle writes 1 again.
	/// </summary>
	public void SectionHeaderToggled(ENCYCLOPEDIA_CLASS c) {
		string key = UserPrefKeyForSection (c);
		// The same key and default as the Add methods, so the value flipped here is the one they
		// will read during the rebuild.
		bool currentShowing = g.GetIntPlayerPref(key, 1) == 1;
		g.SetIntPlayerPref (key, currentShowing ? 0 : 1);
		ReAddTableContents ();
		// false keeps the current scroll offset, so collapsing or expanding a section does not
		// jump the list back to the top.
		StartCoroutine (FixTable(false) );
	}
	
	/// <summary>
	/// The display title doubles as the pref key through UserPrefKeyForSection, so changing a
	/// string here also changes which stored pref that section uses.
	/// </summary>
	private string TitleForSection (ENCYCLOPEDIA_CLASS encyclopediaClass) {
		switch (encyclopediaClass) {
		case ENCYCLOPEDIA_CLASS.POWERS:
			return "Powers";
		case ENCYCLOPEDIA_CLASS.PRODUCTION:
			return "Production";
		case ENCYCLOPEDIA_CLASS.WARFARE:
			return "Warfare";
		case ENCYCLOPEDIA_CLASS.RESEARCH:
			return "Research";
		case ENCYCLOPEDIA_CLASS.BREEDING:
			return "Breeding";
		case ENCYCLOPEDIA_CLASS.GENERAL:
			return "Game";
		case ENCYCLOPEDIA_CLASS.POTIONS:
			return "Potions";
		case ENCYCLOPEDIA_CLASS.EVOLUTION:
			return "Evolution & Mutations";
		case ENCYCLOPEDIA_CLASS.METAEVOLUTION:
			return "Meta Evolutions & RADs";
		case ENCYCLOPEDIA_CLASS.GODS:
			return "Gods";
		default:
			// Any class without a case gets this title and therefore the shared key "PREF-No Title
			// Set!-SHOWN".
			return "No Title Set!";
		}
	}
	
	private string UserPrefKeyForSection (ENCYCLOPEDIA_CLASS encyclopediaClass) {
		// For example, EVOLUTION gives "PREF-Evolution & Mutations-SHOWN". If a title is renamed,
		// the old pref is no longer found and that section falls back to expanded.
		return "PREF-" + TitleForSection(encyclopediaClass) + "-SHOWN";
	}
	
	
	
}
