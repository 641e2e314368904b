// Jobs of the tutorial, dialogs, notifications and menus, run through the scene as the host loads it.
using System.Linq;
using UnityEngine;
using Xunit;
using static DIALOG_SEQUENCE;
using static GAME_SCREEN;

public class JobsTutorialAndMenusTests
{
	/// <summary>
	/// The shorthand properties read the singletons on every access, not once, so after Reload
	/// starts the scene again they point at the new instances rather than at objects from the
	/// earlier run.
	/// </summary>
	static GameState G { get { return GameScene.G; } }
	static IAPController IAP { get { return IAPController.Instance; } }
	static GameMenuController GM { get { return GameMenuController.Instance; } }
	static TutorialController T { get { return TutorialController.Instance; } }
	static GlobalUIController UI { get { return GlobalUIController.Instance; } }
	static NotificationController NC { get { return NotificationController.Instance; } }
	static NotificationPanelController Toast { get { return NC.notificationPanelController; } }
	static string ToastText { get { return Toast.NotificationLabel.text; } }

	/// <summary>
	/// Unity's FindObjectOfType returns the first active object of that type or null when there is
	/// none, so the tests can use a null result to check that a menu or panel has closed.
	/// </summary>
	static X Find<X>() where X : Object { return Object.FindObjectOfType<X>(); }

	// A new game past the intro and the breeding lesson, with these dialogs read as well.
	static void Play(params DIALOG_SEQUENCE[] read)
	{
		// PlayIntro leaves BREEDING_INTRO as the open dialog, and Read finishes it. Only then are
		// the given sequences marked complete, so the game starts from a known point in the
		// tutorial.
		GameScene.Start();
		GameScene.PlayIntro();
		Read();
		T.AddDialogSequencesAsComplete(read);
	}

	// Reads the open dialog; on each line that waits for the player, the player does the next of asked.
	static void Read(params System.Action[] asked) { GameScene.FinishDialog(asked); }

	// The first unassigned creature's card.
	static StandardCreatureCardController FirstCard { get { return PopulationController.Instance.UnassignedCreatureCardControllers[0]; } }

	// Saves, quits and starts the same player's game again.
	static void Reload() { DataController.Instance.SaveGame(); GameScene.Start(true); }

	/// <summary>
	/// The default step of a tenth of a second is the frame size most tests use. Long waits use a
	/// coarser step only where a test passes one.
	/// </summary>
	static void Step(float seconds, float dt = 0.1f) { GameScene.Step(seconds, dt); }

	static void WaitForPageButton()
	{
		// Waits up to five seconds for the page button to appear, which shows the current line has
		// finished typing. The assert fails if the wait runs out.
		Assert.True(GameScene.Until(() => T.DialogController.PageButton.gameObject.activeSelf, 5f));
	}

	static void Press(string keys)
	{
		// One step follows the key press so that the frame which handles the input runs before the
		// test checks its result.
		Engine.PressKeys(keys);
		Step(0.1f);
	}

	/// <summary>
	/// Casts every button to DerpsActionButtonController. A menu holding any other kind of button
	/// would throw an InvalidCastException here instead of failing an assert.
	/// </summary>
	static DERPS_ACTION[] Actions(DerpsActionMenuController m) { return m.ActionButtonControllers.Select(b => ((DerpsActionButtonController)b).derpsActionItem.DerpsAction).ToArray(); }

	/// <summary>
	/// Indexes the tab list by the enum's integer value, so the order of AreaButtonControllers has
	/// to match the order of GAME_SCREEN. The four-tab check in the load test relies on the same
	/// order.
	/// </summary>
	static AreaButtonController Tab(GAME_SCREEN screen) { return UI.AreaButtonControllers[(int)screen]; }

	static void ClickTab(GAME_SCREEN screen)
	{
		// Sets the static current button first, as a real click would, so ScreenSelected handles
		// this tab and not whichever button was pressed last.
		UIButton.current = Tab(screen).ScreenSelectButton;
		UI.ScreenSelected();
	}

	// ---- tutorial and quests ----

	[Fact]
	public void SpawnDialog_ShowsOneDialogAndQueuesTheNext()
	{
		// Five calls to SpawnDialog follow. Only the first CANDY_GAME_INTRO is expected in the
		// queue: the duplicate, the dialog already open, and WELCOME add nothing.
		GameScene.Start();
		GameScene.PlayIntro();
		Assert.Equal(BREEDING_INTRO, T.CurrentDialogSequence);
		T.SpawnDialog(CANDY_GAME_INTRO);
		T.SpawnDialog(CANDY_GAME_INTRO);
		T.SpawnDialog(BREEDING_INTRO);
		T.SpawnDialog(WELCOME);
		Assert.Equal(new[] { CANDY_GAME_INTRO }, T.Dialogs.Select(d => d.DialogSequence));
		// Finishing the breeding lesson moves the queued dialog to the front and records it as
		// started.
		Read();
		Assert.Equal(CANDY_GAME_INTRO, T.CurrentDialogSequence);
		Assert.Contains((int)CANDY_GAME_INTRO, G.DialogsStarted);
		WaitForPageButton();
		// The label is compared only after the page button shows, because while the typewriter
		// effect runs the text is still partial.
		Assert.Equal("[00FF00]Fortua:[-] Spend Candy on the Chrono Candy game.", T.DialogController.DialogLabel.text);
		// No exception may be recorded anywhere in the scene during the run.
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ShowDialog_ClosesOpenPanelsButNotForTheCandyGameLesson()
	{
		Play();
		GM.OpenEncyclopedia();
		T.SpawnDialog(CANDY_GAME_INTRO);
		// The encyclopedia stays open when the candy game lesson appears. Panels close only once
		// the follow-up lesson shows.
		Assert.Single(UI.OpenGamePanels);
		Read();
		Assert.Equal(FIRST_CANDY_EARNED, T.CurrentDialogSequence);
		Assert.Empty(UI.OpenGamePanels);
	}

	[Fact]
	public void PageButton_FinishesTheLineThenClosesTheDialog()
	{
		Play();
		T.SpawnDialog(EXPLAIN_OFFLINE);
		DialogController d = T.DialogController;
		// Pressing page while the typewriter effect is still active is the case being tested, so
		// the test waits for that state first.
		Assert.True(GameScene.Until(() => d.TypewriterEffect.isActive, 5f));
		// The first press completes the line at once and brings up the page button. The second
		// press, with no lines left, closes the dialog and records it as finished.
		d.PageButtonPressed();
		Assert.Equal("[00FF00]Vita:[-] Time away comes back as Time Warp.", d.DialogLabel.text);
		Assert.True(d.PageButton.gameObject.activeSelf);
		d.PageButtonPressed();
		Assert.Equal(DIALOG_SEQUENCE.NONE, T.CurrentDialogSequence);
		Assert.Contains((int)EXPLAIN_OFFLINE, G.DialogsFinished);
		// Deactivation is checked only after a second and a half, which lets the closing animation
		// run.
		Step(1.5f);
		Assert.False(d.gameObject.activeSelf);
	}

	[Fact]
	public void SkipButton_MarksTheDialogReadAndSaysWhereToReread()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		// Skipping the open breeding lesson marks it finished without reading it and opens
		// DIALOG_SKIPPED in its place.
		T.DialogController.SkipButtonPressed();
		Assert.Contains((int)BREEDING_INTRO, G.DialogsFinished);
		Assert.Equal(DIALOG_SKIPPED, T.CurrentDialogSequence);
		WaitForPageButton();
		Assert.Equal("[00FF00]Vita:[-] Skipped. Past dialogs can be read from the game menu.", T.DialogController.DialogLabel.text);
	}

	[Fact]
	public void DialogCompleted_ProductionIntroOpensTheTabGivesCookiesAndRoom()
	{
		Play();
		Assert.False(Tab(PRODUCTION_SCREEN).gameObject.activeSelf);
		// Cookies are set to 5 so the reward can be read off exactly: 5 plus the 300 the lesson
		// gives is the 305 asserted below.
		G.Cookies = 5;
		T.SpawnDialog(PRODUCTION_INTRO);
		T.DialogController.SkipButtonPressed();  // not stepped through: the backstop makes up for it
		Assert.True(Tab(PRODUCTION_SCREEN).gameObject.activeSelf);
		Assert.Equal(305d, (double)G.Cookies);
		Assert.Equal(4, (int)G.PopulationLimit);
		// When the production lesson completes, it goes straight on to the warfare quest and also
		// adds that quest to the active ones.
		Assert.Equal(QUEST_UNLOCK_WARFARE, T.CurrentDialogSequence);
		Assert.Contains(T.ActiveQuests, q => q.DialogSequence == QUEST_UNLOCK_WARFARE);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void DialogCompleted_CandyEnergyAndTimeWarpRewards()
	{
		Play();
		T.SpawnDialog(CANDY_GAME_INTRO);
		Read();
		// Reading the candy game lesson grants 10 Chrono Candy and announces the gift in a toast.
		Assert.Equal(10, (int)G.ChronoCandy);
		Assert.Equal("+10 Chrono Candies Added!", ToastText);
		Read();  // the candy earned lesson it brings

		T.SpawnDialog(ERROR_OUT_OF_ENERGY);
		T.DialogController.SkipButtonPressed();  // not stepped through to its potion
		// Skipping the out-of-energy dialog still gives its reward of 5 energy potions.
		Assert.Equal(5, (int)G.PotionCountEnergy);
		Read();

		PowersController.Instance.TimeWarpTriggered(60);  // the first warp pauses progress for its dialog
		Assert.True(GameController.Instance.PauseProgress);
		// Closing the first time-warp dialog lifts the pause it set.
		Read();
		Assert.False(GameController.Instance.PauseProgress);
	}

	[Fact]
	public void J84_DialogLineLiftsItsTargetOverTheDialogThenBack()
	{
		Play();
		AreaButtonController tab = Tab(PRODUCTION_SCREEN);
		// Records the button's original parent, so the test can later confirm it goes back to
		// exactly where it was.
		Transform home = tab.ScreenSelectButton.transform.parent;
		T.SpawnDialog(PRODUCTION_INTRO);
		Transform panel = T.DialogController.PanelForHighlightedGameObjects;
		// While a line names the tab, its button is moved under the dialog's highlight panel so it
		// shows above the dialog. The tab is also made visible for that line, even though it is
		// still locked.
		Assert.Same(panel, tab.ScreenSelectButton.transform.parent);
		Assert.True(tab.gameObject.activeSelf);  // the locked tab shows for the line that names it
		WaitForPageButton();
		T.DialogController.PageButtonPressed();
		Step(1f);
		Assert.Same(panel, tab.ScreenSelectButton.transform.parent);  // the next line names it too
		// Clicking the highlighted tab moves the dialog on to the next line and puts the button
		// back under its original parent.
		ClickTab(PRODUCTION_SCREEN);
		Step(0.5f);
		Assert.Equal("[00FF00]Fortua:[-] Put a creature to work baking.", T.DialogController.DialogLabel.text);
		Assert.Same(home, tab.ScreenSelectButton.transform.parent);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J85_ANewGamesLessonsWaitForThePlayerToDoWhatTheyAsk()
	{
		GameScene.Start();
		GameScene.PlayIntro();
		Read();  // its lines that wait for a first and a second creature pass at once: the King and Queen count
		// The lesson chain up to the leadering lesson plays on its own in game time, so the test
		// allows up to 35 seconds at tenth-of-a-second steps.
		Assert.True(GameScene.Until(() => T.CurrentDialogSequence == LEADERING_INTRO, 35f, 0.1f));
		Read(() => FirstCard.SetAsLeader());
		// Setting a leader during the lesson is counted in the player's leaders-replaced stat.
		Assert.Equal(1d, (double)G.GetPlayerStat(PLAYER_STAT_TYPE.LEADERS_REPLACED).StatValue);

		// The sacrifice line holds, with progress paused, until the player sacrifices.
		Assert.Equal(SACRIFICE_INTRO, T.CurrentDialogSequence);
		WaitForPageButton();
		T.DialogController.PageButtonPressed();
		// After the page press and three seconds of game time, the line is still waiting for a
		// sacrifice. The page button stays hidden and progress stays paused until the sacrifice is
		// made.
		Step(3f);
		Assert.True(T.DialogController.WaitingOnConditionToBeMet);
		Assert.False(T.DialogController.PageButton.gameObject.activeSelf);
		Assert.True(GameController.Instance.PauseProgress);
		Read(() => FirstCard.SacrificeCreature());

		// The powers lesson: the menu, a creature bred at once (progress goes on), the gods' button.
		Assert.Equal(POWERS_INTRO, T.CurrentDialogSequence);
		// The three actions run in order on the lines that wait: open the powers menu, run its
		// first button, which breeds a creature at once, then press the gods' button. The check
		// inside the last action confirms progress was not paused during this lesson.
		Read(PowersController.Instance.OpenActionMenu,
			() => Find<PowerActionMenuController>().ActionButtonControllers[0].ExecuteCallback(),
			() => { Assert.False(GameController.Instance.PauseProgress); T.GodsDialogButtonPressed(); });
		Read();  // the production quest

		// The production lesson: the screen, a baker, back to breeding, the population, its upgrade.
		PopulationController.Instance.MaxPopulationStat = 20;
		Assert.True(GameScene.Until(() => T.CurrentDialogSequence == PRODUCTION_INTRO, 2f));
		// Six player actions drive the lesson's waiting lines in order: switch screen, assign a
		// baker, go back, open the node details, start the upgrade, and buy it with cookies.
		Read(() => ClickTab(PRODUCTION_SCREEN), () => FirstCard.SetAsCookieProduction(), () => ClickTab(BREEDING_SCREEN),
			BreedingScreenController.Instance.OpenNodeDetailsPanel, () => UI.CurrentNodeDetailsController.UpgradeButtonPressed(),
			() => Find<UpgradePanelController>().BuyUpgradeWithCookiesButtonPressed());
		Assert.Single(ProductionScreenController.Instance.CookieWorkers);
		Assert.Equal(4, (int)G.PopulationLimit);
		Assert.InRange((double)G.Cookies, 350d, 360d);  // 300 given while the population line waited, 250 spent, 300 at its end
		Assert.Equal(QUEST_UNLOCK_WARFARE, T.CurrentDialogSequence);
		Assert.Empty(Engine.Exceptions);
	}

	// Reads the sacrifice lesson (the player breeds one at once and sacrifices it): the powers lesson
	// follows and the production quest waits behind it.
	static void ReadSacrificeLesson()
	{
		T.SpawnDialog(SACRIFICE_INTRO);
		// The sacrifice lesson waits for a sacrifice. An instant breed supplies a creature first,
		// so the first card can be sacrificed.
		Read(() => { PowersController.Instance.InstaBreedTriggered(); FirstCard.SacrificeCreature(); });
		Assert.Equal(POWERS_INTRO, T.CurrentDialogSequence);
	}

	[Fact]
	public void TriggerCondition_StrongCreatureCompletesTheQuestOnceUnpaused()
	{
		Play();
		ReadSacrificeLesson();
		T.GodsDialogButtonPressed();
		Read();
		Assert.Contains(T.ActiveQuests, q => q.DialogSequence == QUEST_UNLOCK_PRODUCTION);
		// Pausing progress has to hold back the quest's completion even after its condition is
		// met, so the test expects no dialog after two seconds.
		GameController.Instance.PauseProgress = true;
		PopulationController.Instance.MaxPopulationStat = 20;
		Step(2f);
		Assert.Equal(DIALOG_SEQUENCE.NONE, T.CurrentDialogSequence);
		// Once progress resumes, the quest completes within a second and a half: a toast, the
		// production lesson, and the quest removed from the active list.
		GameController.Instance.PauseProgress = false;
		Step(1.5f);
		Assert.Equal(PRODUCTION_INTRO, T.CurrentDialogSequence);
		Assert.Equal("Quest Complete!", ToastText);
		Assert.DoesNotContain(T.ActiveQuests, q => q.DialogSequence == QUEST_UNLOCK_PRODUCTION);
	}

	[Fact]
	public void Load_ResumesTheTutorialAtTheNextQuestAndHidesLockedTabs()
	{
		// Marks the three lessons after breeding as complete. Reload then saves the game and
		// starts it again, so the resumed tutorial state comes from the loaded save.
		Play(LEADERING_INTRO, SACRIFICE_INTRO, POWERS_INTRO);
		Reload();
		GameScene.PlayIntro();
		Assert.Equal(QUEST_UNLOCK_PRODUCTION, T.CurrentDialogSequence);
		Assert.True(PowersController.Instance.PowersMenuButton.gameObject.activeSelf);
		// After loading, only the first area tab is shown. The rest stay hidden because their
		// lessons have not been read.
		Assert.Equal(new[] { true, false, false, false }, UI.AreaButtonControllers.Select(a => a.gameObject.activeSelf));
		Read();
		PopulationController.Instance.MaxPopulationStat = 20;
		Step(1.5f);
		Assert.Equal(PRODUCTION_INTRO, T.CurrentDialogSequence);
	}

	[Fact]
	public void Load_AfterTheProductionUpgradesResumesTheSugarRushQuest()
	{
		DIALOG_SEQUENCE[] open = { DIALOG_SEQUENCE.NONE, PRODUCTION_UPGRADE_PRESTIGE_AVAILABLE, EVOLUTION_TRIGGERED, QUEST_UNLOCK_SUGAR_RUSH };
		// Every sequence is marked complete except the four listed. NONE is left out so the
		// placeholder value is never recorded as read.
		Play(((DIALOG_SEQUENCE[])System.Enum.GetValues(typeof(DIALOG_SEQUENCE))).Except(open).ToArray());
		Reload();
		GameScene.PlayIntro();
		Assert.Equal(QUEST_UNLOCK_SUGAR_RUSH, T.CurrentDialogSequence);
		// With the production upgrades quest already done, loading resumes at the sugar rush quest
		// and does not bring the finished quest back.
		Assert.DoesNotContain(T.ActiveQuests, q => q.DialogSequence == QUEST_UNLOCK_PRODUCTION_UPGRADES);
	}

	[Fact]
	public void GodsButton_ClosesThePowersLessonThenShowsTheOpenQuest()
	{
		Play();
		// The gods' button stays hidden until the powers lesson is reached.
		Assert.False(T.GodsDialogButton.gameObject.activeSelf);
		ReadSacrificeLesson();
		// During the powers lesson, the gods' button finishes that lesson and opens the pending
		// production quest.
		T.GodsDialogButtonPressed();
		Assert.Equal(QUEST_UNLOCK_PRODUCTION, T.CurrentDialogSequence);
		Assert.Contains((int)POWERS_INTRO, G.DialogsFinished);
		Read();
		Assert.True(T.GodsDialogButton.gameObject.activeSelf);
		Assert.Equal("scroll", T.GodsDialogActionSprite.spriteName);
		Assert.Equal("Fortua-head", T.GodsDialogGodSprite.spriteName);
		// With a quest active, pressing the gods' button again shows that quest. Once it is
		// skipped, the button instead gives a try-again toast and the skipped dialog.
		T.GodsDialogButtonPressed();
		Assert.Equal(QUEST_UNLOCK_PRODUCTION, T.CurrentDialogSequence);
		T.DialogController.SkipButtonPressed();
		T.GodsDialogButtonPressed();
		Assert.Equal(DIALOG_SKIPPED, T.CurrentDialogSequence);
		Assert.Equal("Try again later!", ToastText);
	}

	[Fact]
	public void PastDialogs_ListsReadDialogsNewestFirstAndOpensOne()
	{
		Play();
		T.SpawnDialog(QUEST_SCOUT_TILE);
		Read();
		// An UNUSED entry is put at the front of the finished list. The test expects opening the
		// past dialogs panel to drop it from both the list and the saved data.
		G.DialogsFinished.Insert(0, (int)UNUSED);
		GM.OpenDialogs();
		PastDialogPanelController p = Find<PastDialogPanelController>();
		PastDialogHeaderController[] heads = p.PastDialogItemsTable.GetComponentsInChildren<PastDialogHeaderController>();
		// Headers run newest first: the quest read last comes before the breeding lesson and the
		// welcome. Only the newest header is white.
		Assert.Equal(new[] { "Quest Scout Tile", "Breeding Intro", "Welcome" }, heads.Select(h => h.HeaderLabel.text));
		Assert.Equal(Color.white, heads[0].HeaderLabel.color);
		Assert.Equal(Constants.YELLOW_TINT, heads[1].HeaderLabel.color);
		Assert.DoesNotContain((int)UNUSED, G.DialogsFinished);
		// Selecting a header opens its lines. The scout quest has a single line, spoken by the god
		// shown on the left.
		heads[0].SectionHeaderSelected();
		PastDialogItemController line = Assert.Single(p.PastDialogItemsTable.GetComponentsInChildren<PastDialogItemController>());
		Assert.Equal("Scout a tile.", line.DialogLineText.text);
		Assert.Equal("Tunda-head", line.LeftGodSprite.spriteName);
		Assert.Empty(Engine.Exceptions);
	}

	// ---- screens, panels and menus ----

	[Fact]
	public void ScreenTab_SwitchesScreenAndPressedAgainOpensItsPopulation()
	{
		Play(WARFARE_INTRO);
		// The first click switches screens and reveals the new screen's panel while the old one
		// hides. A second click on the same tab opens the node details for that screen's role.
		ClickTab(WARFARE_SCREEN);
		Assert.Equal(WARFARE_SCREEN, UI.CurrentScreen);
		Assert.Same(WarfareScreenController.Instance, UI.CurrentScreenController);
		Step(0.5f);
		Assert.True(WarfareScreenController.Instance.PanelRevealTweenAlpha.gameObject.activeSelf);
		Assert.False(BreedingScreenController.Instance.PanelRevealTweenAlpha.gameObject.activeSelf);
		ClickTab(WARFARE_SCREEN);
		Assert.Equal(CREATURE_ROLE.SOLDIER, UI.CurrentNodeDetailsController.NodeCreaturesRole);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ScreenRefresh_ProductionTabTellsWhenCreaturesBake()
	{
		Play(PRODUCTION_INTRO);
		Step(0.2f);
		AreaButtonController tab = Tab(PRODUCTION_SCREEN);
		// With nobody baking, the production tab shows a warning label whose colour tween is
		// running. Assigning one creature replaces the warning with its baking status and stops
		// the tween.
		Assert.Equal("No Species 1 Baking!", tab.StatusLabel.text);
		Assert.True(tab.StatusLabel.GetComponent<TweenColor>().enabled);
		PopulationController.Instance.ChangeCreatureRole(G.Creatures[0], CREATURE_ROLE.COOKIE_PRODUCTION);
		Step(0.1f);
		Assert.StartsWith("Baking: ", tab.StatusLabel.text);
		Assert.False(tab.StatusLabel.GetComponent<TweenColor>().enabled);
		// The label reads 1/1 because the single creature is the whole population and it is now
		// baking.
		Assert.Equal("1/1", ProductionScreenController.Instance.GlobalPopulationLabel.text);
	}

	[Fact]
	public void NodeDetails_OpensForTheScreenRoleAndClosesAgain()
	{
		Play(PRODUCTION_INTRO);
		// The breeding screen's details show leaders. Opening them again closes them once the
		// close animation has run, and switching screens closes them as well.
		BreedingScreenController.Instance.OpenNodeDetailsPanel();
		Assert.Equal(CREATURE_ROLE.LEADER, UI.CurrentNodeDetailsController.NodeCreaturesRole);
		BreedingScreenController.Instance.OpenNodeDetailsPanel();
		Step(0.5f);
		Assert.Null(UI.CurrentNodeDetailsController);
		BreedingScreenController.Instance.OpenNodeDetailsPanel();
		ClickTab(PRODUCTION_SCREEN);
		Step(0.5f);
		Assert.Null(UI.CurrentNodeDetailsController);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TabHover_MarksTheTabRoleAsDropTarget()
	{
		Play(WARFARE_INTRO);
		// Hovering over a tab or dragging onto it marks that screen's role as the drop target.
		// Hovering out, or clicking a tab, clears it back to UNKNOWN.
		Tab(WARFARE_SCREEN).TabHoveredOver();
		Assert.Equal(CREATURE_ROLE.SOLDIER, UI.CurrentHoveredDerpNodeRole);
		Tab(WARFARE_SCREEN).TabHoveredOut();
		Assert.Equal(CREATURE_ROLE.UNKNOWN, UI.CurrentHoveredDerpNodeRole);
		Tab(BREEDING_SCREEN).TabDraggedOver();
		Assert.Equal(CREATURE_ROLE.LEADER, UI.CurrentHoveredDerpNodeRole);
		ClickTab(WARFARE_SCREEN);
		Assert.Equal(CREATURE_ROLE.UNKNOWN, UI.CurrentHoveredDerpNodeRole);
	}

	[Fact]
	public void DerpsMenu_OffersEachScreensActionsAndClosesOnASecondPress()
	{
		Play(PRODUCTION_INTRO);
		BreedingScreenController.Instance.OpenActionMenu();
		DerpsActionMenuController m = Find<DerpsActionMenuController>();
		// The breeding screen's menu offers five actions in this order. A second press of the same
		// menu button removes the menu after its closing animation.
		Assert.Equal(new[] { DERPS_ACTION.AUTO_SACRIFICE_LEADERS, DERPS_ACTION.MASS_SACRIFICE, DERPS_ACTION.SORT, DERPS_ACTION.MUTATIONS, DERPS_ACTION.EVOLUTIONS },
			Actions(m));
		Assert.Equal(new Vector3(141, -141, 0), m.ActionButtonControllers[1].TweenPosition.to);
		BreedingScreenController.Instance.OpenActionMenu();
		Step(1.5f);
		Assert.Null(Find<DerpsActionMenuController>());

		ClickTab(PRODUCTION_SCREEN);
		ProductionScreenController.Instance.OpenActionMenu();
		m = Find<DerpsActionMenuController>();
		// The production menu has four actions. The last one, run after one step, opens the node
		// details for the production role.
		Assert.Equal(new[] { DERPS_ACTION.UPGRADE, DERPS_ACTION.MASS_SACRIFICE, DERPS_ACTION.MASS_UNASSIGN, DERPS_ACTION.NODE_DETAILS },
			Actions(m));
		Step(0.1f);
		m.ActionButtonControllers[3].ExecuteCallback();
		Assert.Equal(CREATURE_ROLE.COOKIE_PRODUCTION, UI.CurrentNodeDetailsController.NodeCreaturesRole);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void KeyN_HidesAndShowsTheUnassignedDrawerButNotDuringADialog()
	{
		Play();
		// Pressing N hides the unassigned drawer, announces it in a toast, and slides the screen
		// UI down.
		Press("N");
		Assert.False(UI.UnassignedDerpsShown);
		Assert.Equal("Unassigned Derps hidden", ToastText);
		Step(1.5f);
		Assert.Equal(-514f, UI.ScreenUITweenPosition.transform.localPosition.y, 1);
		T.SpawnDialog(CANDY_GAME_INTRO);
		// While a dialog is open, N does nothing. It works again once the dialog and its follow-up
		// have been read.
		Press("N");
		Assert.False(UI.UnassignedDerpsShown);
		Read();
		Read();
		Press("N");
		Assert.True(UI.UnassignedDerpsShown);
		Step(1.5f);
		Assert.Equal(0f, UI.ScreenUITweenPosition.transform.localPosition.y, 1);
	}

	[Fact]
	public void SpecialOfferNag_ShowsWhileOffersAreOnSale()
	{
		GameScene.Start();
		// At start the offer nag is shown and wobbling. After fifteen and a half seconds the
		// wobble has stopped while the nag itself remains shown.
		Assert.True(UI.SpecialOfferNag.activeSelf);
		Assert.True(UI.SpecialOfferNag.GetComponent<TweenRotation>().enabled);
		Step(15.5f, 0.5f);
		Assert.False(UI.SpecialOfferNag.GetComponent<TweenRotation>().enabled);
		// Recording a purchase of every special offer leaves nothing on sale, so refreshing the
		// nag hides it.
		foreach (ShopItemData offer in IAP.AvailableShopItemsForArea(SHOP_AREA.SPECIAL_OFFERS))
			G.PurchaseItems.Add(new PurchaseItem(offer.IAPID, 1));
		UI.UpdateSpecialOfferNag();
		Assert.False(UI.SpecialOfferNag.activeSelf);
	}

	// ---- toasts, popups and feedback ----

	[Fact]
	public void Toasts_ShowOneAtATimeWithoutRepeats()
	{
		Play();
		// The duplicate "Two" is dropped. Toasts show one at a time: "One" with its sprite first,
		// then "Two", then none.
		NC.SpawnNotification(new Notification("One", "slurpy"));
		NC.SpawnNotification(new Notification("Two"));
		NC.SpawnNotification(new Notification("Two"));
		Step(0.5f);
		Assert.Equal("One", ToastText);
		Assert.Equal("slurpy", Toast.NotificationSprite.spriteName);
		Step(2.5f);
		Assert.Equal("Two", ToastText);
		Step(3f);
		Assert.False(Toast.gameObject.activeSelf);
	}

	[Fact]
	public void Toasts_DroppedWhenOffUnlessForcedAndForgottenOnLoad()
	{
		Play();
		// With toasts switched off, an ordinary toast never shows. A toast whose last argument is
		// true shows anyway.
		UI.ToastNotifications = false;
		NC.SpawnNotification(new Notification("Quiet"));
		Assert.False(Toast.gameObject.activeSelf);
		NC.SpawnNotification(new Notification("Loud", "", SFX_TYPE.NONE, true));
		NC.SpawnNotification(new Notification("Waiting", "", SFX_TYPE.NONE, true));
		Assert.Equal("Loud", ToastText);
		// The queued forced toast does not come back after a save and load, so the toast queue is
		// not carried through the save.
		DataController.Instance.SaveGame();
		DataController.Instance.LoadGame();
		Step(6f);
		Assert.NotEqual("Waiting", ToastText);
	}

	[Fact]
	public void Popups_WaitTheirTurnAndRunTheirActions()
	{
		Play();
		int confirmed = 0, cancelled = 0;
		// Only one popup is open at a time. The second waits until the first is confirmed, and the
		// first shows no cost sprite.
		NC.SpawnPopup(new Popup("First", "Sure?", () => confirmed++, "Yes"));
		NC.SpawnPopup(new Popup("Reset", "Costs 10", null, () => cancelled++, "10", false, POPUP_COST_TYPE.SLURPIES));
		PopupController p = Assert.Single(Object.FindObjectsOfType<PopupController>());
		Assert.Equal("Sure?", p.MessageLabel.text);
		Assert.False(p.ConfirmButtonSprite.gameObject.activeSelf);
		p.ConfirmButtonPressed();
		Assert.Equal(1, confirmed);
		Step(0.5f);
		p = Assert.Single(Object.FindObjectsOfType<PopupController>());
		// The popup with a slurpy cost shows the slurpy sprite, a disabled confirm button and a
		// red label. Closing it runs its cancel action and leaves no panel open.
		Assert.Equal("slurpy", p.ConfirmButtonSprite.spriteName);
		Assert.False(p.ConfirmButton.isEnabled);
		Assert.Equal(Constants.RED_TINT, p.ConfirmButtonLabel.color);
		p.CloseButtonPressed();
		Step(0.5f);
		Assert.Equal(1, cancelled);
		Assert.Empty(Object.FindObjectsOfType<PopupController>());
		Assert.Empty(UI.OpenGamePanels);
	}

	[Fact]
	public void FloatingLabel_RisesFadesAndGoesBackToThePool()
	{
		Play();
		// A floating label starts fully opaque, rises, and is deactivated after about a second and
		// a half.
		FloatingLabelController f = UI.SpawnFloatingLabel("+5", "slurpy", Color.red, UI.EnergyLabel.transform);
		Assert.Equal("+5", f.Label.text);
		Assert.Equal(1f, f.TweenAlpha.value);
		Step(0.5f);
		Assert.True(f.TweenPosition.to.y > f.TweenPosition.from.y);
		Step(1f);
		Assert.False(f.gameObject.activeSelf);
		UI.LowAnimationMode = true;
		// In low-animation mode a plain label is not spawned and the call returns null. A call
		// that passes true as its last argument still spawns one.
		Assert.Null(UI.SpawnFloatingLabel("+5", "slurpy", Color.red, UI.EnergyLabel.transform));
		Assert.NotNull(UI.SpawnFloatingLabel("+1", "candy", Color.red, UI.EnergyLabel.transform, 0, 120, true));
	}

	[Fact]
	public void ClickLabel_ShowsTheCookiesOfATapAndFades()
	{
		Play(PRODUCTION_INTRO);
		// Fixes the inspire benefit and the cookies per second, so that a single tap earns a set
		// amount.
		G.InspireBenefit = 1f;
		ProductionScreenController.Instance.TotalCookiesPerSecond = 100;
		double before = G.Cookies;
		ProductionScreenController.Instance.CookieFactoryClicked();
		ClickLabel label = Find<ClickLabel>();
		// The click label shows exactly the cookies gained from the tap, in the game's number
		// format. It then moves, fades, and is deactivated.
		Assert.Equal(NumberFormatting.MegaFormat(G.Cookies - before, true), label.Label.text);
		Vector3 start = label.transform.position;
		Step(0.5f);
		Assert.NotEqual(start, label.transform.position);
		Assert.True(label.LabelAlphaTween.value < 1f);
		Step(1f);
		Assert.False(label.gameObject.activeSelf);
	}

	[Fact]
	public void Tooltip_ShowsTheTextOfTheWidgetUnderThePointer()
	{
		Play();
		PrinerexUITooltip tip = Find<PrinerexUITooltip>();
		// OnTooltip is the message that asks for a tooltip: true shows the widget's text at full
		// alpha, false clears it.
		T.GodsDialogButton.gameObject.SendMessage("OnTooltip", true);
		Assert.Equal("Messages from the Gods!", tip.TooltipLabel.text);
		Assert.Equal(1f, tip.TooltipLabel.alpha);
		T.GodsDialogButton.gameObject.SendMessage("OnTooltip", false);
		Assert.Equal("", tip.TooltipLabel.text);
		Assert.Equal("[00FF00]Breeding Screen[-]: Breed better Species 1!",
			Tab(BREEDING_SCREEN).ScreenSelectButton.GetComponent<TooltipTool>().TooltipText);
	}

	[Fact]
	public void Blackout_CoversTheScreenWhileAPurchaseIsUnderway()
	{
		Play();
		BlackoutPanelController b = IAP.BlackoutPanelController;
		Assert.False(b.gameObject.activeSelf);
		// Starting the purchase of the first slurpy shop item shows the blackout at once, and it
		// fades in to full alpha.
		IAP.SetStartPurchasingItem(DataController.Instance.GameData.ShopItems.Find(i => i.ShopItemType == SHOP_ITEM_TYPE.SLURPIES));
		Assert.True(b.gameObject.activeSelf);
		Step(1.5f);
		Assert.Equal(1f, b.TweenAlpha.value);
		// Resetting the purchase state clears the purchasing flag and hides the blackout after it
		// fades out.
		IAP.ResetPurchasingState();
		Step(1.5f);
		Assert.False(b.gameObject.activeSelf);
		Assert.False(IAP.PurchasingItem);
	}

	// ---- game menu, encyclopedia, settings, sound ----

	[Fact]
	public void GameMenu_OpensFiveItemsAndAnItemOpensItsPanel()
	{
		Play();
		// A claimable achievement lights the game menu's notification label within about a second.
		// Inside the menu, the achievements button shows its own label.
		G.AchievementItems[0].AchievementState = ACHIEVEMENT_STATE.CLAIMABLE;
		Step(1.1f);
		Assert.True(GM.NotificationLabel.gameObject.activeSelf);
		GM.OpenActionMenu();
		GameMenuActionMenuController m = Find<GameMenuActionMenuController>();
		Assert.Equal(new[] { "Book", "speech bubble", "achievements", "disc", "Settings" }, m.ActionButtonControllers.Select(b => b.ButtonSprite.spriteName));
		Assert.Equal(new Vector3(379, 0, 0), m.ActionButtonControllers[3].TweenPosition.to);
		Assert.StartsWith("[00FF00]Encyclopedia of Derp[-]", m.ActionButtonControllers[0].TooltipTool.TooltipText);
		Step(0.1f);
		Assert.True(((GameMenuActionButtonController)m.ActionButtonControllers[2]).NotificationLabel.gameObject.activeSelf);
		// The first item opens the encyclopedia, and the menu closes by itself. Opening the menu
		// twice toggles it shut.
		m.ActionButtonControllers[0].ExecuteCallback();
		Assert.NotNull(Find<EncyclopediaPanelController>());
		Step(0.5f);
		Assert.Null(Find<GameMenuActionMenuController>());
		GM.OpenActionMenu();
		GM.OpenActionMenu();
		Step(1.5f);
		Assert.Null(Find<GameMenuActionMenuController>());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void Encyclopedia_ListsSectionsAndRemembersAClosedOne()
	{
		Play();
		GM.OpenEncyclopedia();
		EncyclopediaPanelController e = Find<EncyclopediaPanelController>();
		EncyclopediaHeaderController[] heads = e.EncyclopediaItemsTable.GetComponentsInChildren<EncyclopediaHeaderController>();
		// The encyclopedia lists eight sections. Sugar Rush is listed, while Fortua and Sacrifice
		// are not.
		Assert.Equal(new[] { "Breeding", "Evolution & Mutations", "Production", "Warfare", "Research", "Powers", "Potions", "Gods" }, heads.Select(h => h.HeaderLabel.text));
		EncyclopediaItemController[] items = e.EncyclopediaItemsTable.GetComponentsInChildren<EncyclopediaItemController>();
		Assert.Equal("Stats", items[0].ItemTitle.text);
		Assert.Contains(items, i => i.ItemTitle.text == "Sugar Rush");
		Assert.DoesNotContain(items, i => i.ItemTitle.text == "Fortua" || i.ItemTitle.text == "Sacrifice");
		// Closing the Breeding section stores 0 in its player pref, where the default would be 1,
		// and removes that section's seven items from the table.
		heads[0].SectionHeaderSelected();
		Assert.Equal(0, G.GetIntPlayerPref("PREF-Breeding-SHOWN", 1));
		Assert.Equal(items.Length - 7, e.EncyclopediaItemsTable.GetComponentsInChildren<EncyclopediaItemController>().Length);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void Settings_TogglesTakeEffectAndAreKeptAsPreferences()
	{
		Play();
		GM.OpenSettings();
		SettingsPanelController s = Find<SettingsPanelController>();
		Assert.Equal("Notifications: [00FF00]On[-]", s.ToastNotificationsLabel.text);
		// Each setting is toggled once. The labels update right away, and every new value survives
		// Reload because it is kept as a preference.
		s.ToastNotificationsButtonPressed();
		s.LowAnimationButtonPressed();
		s.SkipBattleAnimationButtonPressed();
		s.StatDeltasButtonPressed();
		s.NumberNotationButtonPressed();
		Assert.Equal("Notifications: [FF4444]Off[-]", s.ToastNotificationsLabel.text);
		Assert.Equal("Numbers: scientific", s.NumberNotationLabel.text);
		Assert.False(UI.ToastNotifications);
		Reload();
		Assert.False(UI.ToastNotifications);
		Assert.True(UI.LowAnimationMode);
		Assert.True(UI.SkipBattleAnimation);
		Assert.True(UI.DisplayStatDeltasAsPercentages);
		Assert.Equal(NUMBER_FORMAT_NOTATION.SCIENTIFIC, NumberFormatting.NumberFormatNotation);
	}

	[Fact]
	public void Volume_MusicToggleAndSoundAreKeptOnLoad()
	{
		Play();
		GM.OpenSettings();
		SettingsPanelController s = Find<SettingsPanelController>();
		// Turning music off sets the player's volume to 0 and updates the label. The SFX volume
		// set next is also restored after Reload, and toggling music from the game menu brings the
		// volume back to 1.
		s.MusicButtonPressed();
		Assert.Equal(0f, AudioController.Instance.MusicPlayer.volume);
		Assert.Equal("Music: [FF4444]Off[-]", s.MusicLabel.text);
		AudioController.Instance.SetSFXVolume(0.4f);
		Reload();
		Assert.Equal(0f, AudioController.Instance.MusicPlayer.volume);
		Assert.Equal(0.4f, AudioController.Instance.SFXPlayer.volume);
		GM.MusicToggled();
		Assert.Equal(1f, AudioController.Instance.MusicPlayer.volume);
	}
}
