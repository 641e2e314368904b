// The start: does the engine's part for the game's scripts and no more. It registers the splash
// scene (0) and the main scene (1), hands the main scene its data, points the game's time request
// at the time-server stand-in on this machine and runs the player loop at real time.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameHost
{
	public const string Version = "1.3.0";

	// One GameObject each, as the game's main scene holds them. DataController comes first: every
	// singleton's Awake subscribes to it. PopulationController loads a save's leaders before the
	// breeding screen makes their cards.
	public static readonly Type[] MainSceneControllers = {
		typeof(DataController), typeof(GameController), typeof(GlobalUIController), typeof(PopulationController),
		typeof(BreedingScreenController), typeof(ProductionScreenController),
		typeof(ResearchScreenController), typeof(WarfareScreenController),
		typeof(PowersController), typeof(PotionsMenuController),
		typeof(TutorialController), typeof(NotificationController), typeof(AudioController),
		typeof(AchievementsController), typeof(IAPController), typeof(PlayFabController),
		typeof(AdController), typeof(GameMenuController), typeof(PrinerexUITooltip)
	};

	// Reference fields that the scripts assign themselves at run time: the scene leaves them null.
	static readonly string[] RunTimeFields = {
		"BreedingScreenController.KingCreatureCardController", "BreedingScreenController.QueenCreatureCardController",
		"TutorialController.DialogController", "CandyGameDerpController.CandyGamePanelController",
		"WarfareScreenController.BattlePanelController", "WarfareScreenController.RaidPanelController",
		"WarfareScreenController.CurrentWarfareCellController", "GlobalUIController.CurrentScreenController",
		"GlobalUIController.CurrentNodeDetailsController", "GlobalUIController.CurrentHoveredCreatureCardController",
		"GlobalUIController.CurrentMenuedCreatureCardController", "GlobalUIController.CurrentPressedCreatureCardController"
	};

	// What the prefabs hold beside their references: the tween whose end calls a handler of the
	// script (script class, tween field, handler).
	static readonly string[][] TweenCallbacks = {
		new[] { "DialogController", "CharacterTweenAlpha", "CharacterTweenAlphaCompleted" },
		new[] { "DialogController", "DialogBoxTweenAlpha", "DialogBoxTweenAlphaCompleted" },
		new[] { "DialogController", "BlackoutTweenAlpha", "BlackoutTweenAlphaCompleted" },
		new[] { "DialogController", "TypewriterEffect", "TypeWriterCompleted" },
		new[] { "ActionMenuController", "ShadowTweenAlpha", "ShadowTweenAlphaFinished" },
		new[] { "ArtifactSpawnController", "TweenAlpha", "TweenAlphaCompleted" },
		new[] { "BattlePanelController", "TweenPanelAlpha", "PanelTweenCompleted" },
		new[] { "BlackoutPanelController", "TweenAlpha", "TweenAlphaCompleted" },
		new[] { "BoxingGloveHitController", "TweenAlpha", "TweenAlphaCompleted" },
		new[] { "CandySpawnController", "TweenAlpha", "TweenAlphaCompleted" },
		new[] { "DailySpinSpawnController", "TweenAlpha", "TweenAlphaCompleted" },
		new[] { "FloatingLabelController", "TweenAlpha", "TweenAlphaCompleted" },
		new[] { "GiftSpawnController", "TweenAlpha", "TweenAlphaCompleted" },
		new[] { "HammerHitController", "TweenAlpha", "TweenAlphaCompleted" },
		new[] { "RaidCompleteController", "TweenAlpha", "TweenAlphaCompleted" },
		new[] { "CandyGameDerpController", "TweenAlpha", "TweenAlphaComplete" },
		new[] { "CandyGameDerpController", "TweenPosition", "TweenPositionComplete" },
		new[] { "CandyGamePanelController", "CandyTweenPosition", "CandyTweenPositionComplete" },
		new[] { "CasinoPanelController", "WheelTweenRotation", "OnWheelTweenRotationComplete" },
		new[] { "ClickLabel", "LabelAlphaTween", "LabelAlphaTweenComplete" },
		new[] { "CreatureCardController", "CellTweenAlpha", "CellTweenAlphaCompleted" }
	};

	// The prefabs' alpha tweens that fade out when played forward (script class, tween field).
	static readonly string[][] FadeOutTweens = {
		new[] { "FloatingLabelController", "TweenAlpha" },
		new[] { "ClickLabel", "LabelAlphaTween" }
	};

	// What each screen's scene object holds, in GAME_SCREEN order: its screen and the role working there.
	static readonly Type[] ScreenTypes = { typeof(BreedingScreenController), typeof(ProductionScreenController), typeof(WarfareScreenController), typeof(ResearchScreenController) };
	static readonly CREATURE_ROLE[] ScreenRoles = { CREATURE_ROLE.LEADER, CREATURE_ROLE.COOKIE_PRODUCTION, CREATURE_ROLE.SOLDIER, CREATURE_ROLE.RESEARCH };

	static void WirePrefab(Component c)
	{
		for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
			foreach (string[] w in TweenCallbacks)
				if (w[0] == t.Name)
				{
					object tween = t.GetField(w[1]).GetValue(c);
					List<EventDelegate> onFinished = tween is UITweener ? ((UITweener)tween).onFinished : ((TypewriterEffect)tween).onFinished;
					EventDelegate.Add(onFinished, new EventDelegate((MonoBehaviour)c, w[2]));
				}
		foreach (string[] w in FadeOutTweens)
			if (w[0] == c.GetType().Name)
			{
				TweenAlpha tween = (TweenAlpha)c.GetType().GetField(w[1]).GetValue(c);
				tween.from = 1f;
				tween.to = 0f;
			}
		// The card grids sort their cards by name, the order the game's sort gives them.
		if (c is PopulationController) ((PopulationController)c).CreatureCardGrid.sorting = UIGrid.Sorting.Alphabetic;
		if (c is NodeDetailsController) ((NodeDetailsController)c).CreatureCardGrid.sorting = UIGrid.Sorting.Alphabetic;
		if (c is CandyGamePanelController)  // the candy game prefab's holes, where the derps pop up
			for (int i = 0; i < 9; i++)
			{
				GameObject hole = new GameObject("Hole");
				hole.transform.SetParent(c.transform, false);
				((CandyGamePanelController)c).derpControllers.Add(hole.AddComponent<CandyGameDerpController>());
				Engine.LoadFromScene(hole);
			}
		if (c is RaidPanelController)  // the raid panel prefab's rows, one per raid type, each with a button per duration
			foreach (RAID_TYPE type in Enum.GetValues(typeof(RAID_TYPE)))
			{
				GameObject row = new GameObject(type + " raids");
				row.transform.SetParent(c.transform, false);
				RaidItemController ric = row.AddComponent<RaidItemController>();
				ric.RaidType = type;
				ric.DurationButtonControllers = new List<RaidDurationButtonController>();
				foreach (RAID_DURATION d in Enum.GetValues(typeof(RAID_DURATION)))
				{
					GameObject b = new GameObject(d + " button");
					b.transform.SetParent(row.transform, false);
					RaidDurationButtonController rdbc = b.AddComponent<RaidDurationButtonController>();
					rdbc.RaidDuration = d;
					rdbc.Button = b.AddComponent<UIButton>();
					ric.DurationButtonControllers.Add(rdbc);
				}
				((RaidPanelController)c).RaidItemControllers.Add(ric);
				Engine.LoadFromScene(row);
			}
	}

	public static void RegisterScenes()
	{
		Engine.KeepNull.UnionWith(RunTimeFields);
		Engine.Loaded = WirePrefab;
		Engine.RegisterScene(0, () => Engine.CreateSceneObject("Splash", typeof(SplashController)));
		Engine.RegisterScene(1, BuildMainScene);
	}

	static void BuildMainScene()
	{
		foreach (Type t in MainSceneControllers)
			Engine.CreateSceneObject(t.Name, t);
		DataController dc = Find<DataController>();
		dc.GameData = LoadGameData();
		dc.Version = Version;

		GlobalUIController ui = Find<GlobalUIController>();
		ui.IntroUIPrefab.AddComponent<IntroController>();  // the intro prefab's script
		// Hidden until a toast, and until a purchase.
		Find<NotificationController>().notificationPanelController.gameObject.SetActive(false);
		Find<IAPController>().BlackoutPanelController.gameObject.SetActive(false);
		// The scene's spawn and death sounds.
		AudioController audio = Find<AudioController>();
		audio.SpawnSounds = audio.SacrificeSounds = new[] { new AudioClip { name = "derp" } };
		Engine.CreateSceneObject("Drag and drop root", typeof(UIPanel), typeof(UIDragDropRoot));  // where a dragged card goes
		UICamera.currentCamera = Engine.CreateSceneObject("UI camera", typeof(Camera), typeof(UICamera)).GetComponent<Camera>();  // the camera that delivers the taps
		// The energy meter and the free research points label each sit in a box of their own (the power
		// icon, the research points), which dialog lines lift onto the dialog.
		foreach (Component c in new Component[] { ui.EnergyMeter, Find<ResearchScreenController>().FreeResearchPointsLabel })
		{
			GameObject box = new GameObject(c.name + " box");
			box.transform.SetParent(c.transform.parent, false);
			c.transform.SetParent(box.transform, false);
		}
		// The screen each cookie upgrade boosts.
		CookieUpgradeController upgrades = Find<ProductionScreenController>().CookieUpgradeController;
		upgrades.WarfareUpgradeController.upgradeType = COOKIE_UPGRADE_TYPE.WARFARE;
		upgrades.ResearchUpgradeController.upgradeType = COOKIE_UPGRADE_TYPE.RESEARCH;

		// The screen tabs, one per GAME_SCREEN, in a grid, listed at the index of their screen's value.
		Transform tabs = Engine.CreateSceneObject("Screen tabs", typeof(UIGrid)).transform;
		ui.AreaButtonControllers = new List<AreaButtonController>();
		foreach (GAME_SCREEN screen in new[] { GAME_SCREEN.BREEDING_SCREEN, GAME_SCREEN.PRODUCTION_SCREEN, GAME_SCREEN.WARFARE_SCREEN, GAME_SCREEN.RESEARCH_SCREEN })
		{
			AreaButtonController tab = Engine.CreateSceneObject(screen + " tab", typeof(AreaButtonController)).GetComponent<AreaButtonController>();
			tab.GameScreen = screen;
			tab.transform.SetParent(tabs);
			ui.AreaButtonControllers.Add(tab);
			ScreenController sc = (ScreenController)UnityEngine.Object.FindObjectOfType(ScreenTypes[(int)screen]);
			sc.GameScreen = screen;
			sc.ScreenCreatureRole = ScreenRoles[(int)screen];
		}
	}

	static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

	/// <summary>The game's data asset, src/GameData.json, read as the engine reads the asset.</summary>
	public static GameData LoadGameData()
	{
		GameData data = ScriptableObject.CreateInstance<GameData>();
		using (Stream s = typeof(GameData).Assembly.GetManifestResourceStream("GameData.json"))
		using (StreamReader r = new StreamReader(s))
			JsonConvert.PopulateObject(r.ReadToEnd(), data);
		return data;
	}

	/// <summary>A line of the console: "click Class.Method" taps the button whose handler that is, on the scene's live
	/// Class, on the next frame; any other line names keys to press for one frame.</summary>
	public static void Command(string line)
	{
		if (!line.StartsWith("click "))
		{
			Engine.PressKeys(line);
			return;
		}
		string[] target = line.Substring(6).Trim().Split('.');
		Engine.Post(() => {
			Type type = typeof(GameController).Assembly.GetType(target[0]);
			UnityEngine.Object instance = type == null ? null : UnityEngine.Object.FindObjectOfType(type);
			MethodInfo handler = instance == null || target.Length != 2 ? null : type.GetMethod(target[1], Type.EmptyTypes);
			if (handler == null)
			{
				UnityEngine.Debug.Log("click: no " + string.Join(".", target) + " in the scene");
				return;
			}
			UnityEngine.Debug.Log("click: " + type.Name + "." + handler.Name);
			handler.Invoke(instance, null);
		});
	}

	public static void Main(string[] args)
	{
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", TimeServer.Start());
		Engine.Reset();
		RegisterScenes();
		SceneManager.LoadScene(0);

		bool inputClosed = false;
		Thread input = new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null)
				Command(line.Trim());
			inputClosed = true;
		});
		input.IsBackground = true;
		input.Start();

		Stopwatch clock = Stopwatch.StartNew();
		double last = 0;
		while (!Engine.QuitRequested)
		{
			if (inputClosed)
			{
				Application.Quit();
				break;
			}
			double now = clock.Elapsed.TotalSeconds;
			Engine.Step((float)(now - last));
			last = now;
			Thread.Sleep(16);
		}
	}
}
