// The host's scene builders: the objects each scene and prefab holds, with the fields the scripts use,
// a plain layout, blank placeholder sprites named for what they show, and Buttons wired as the scenes wire them.
using System;
using Rummy500;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Main starts at LoadingScene; the other scenes are reached by these names.
	/// </summary>
	public static void Register()
	{
		Engine.Scenes["LoadingScene"] = Loading;
		Engine.Scenes["WelcomeScene"] = Welcome;
		Engine.Scenes["MainMenu"] = MainMenu;
		Engine.Scenes["GameScene"] = Game;
	}

	/// <summary>
	/// Every node gets a RectTransform sized through sizeDelta; localPosition is set before
	/// SetParent with worldPositionStays false, so the local values survive parenting. A null
	/// parent leaves a root object, 100x100 at the origin by default.
	/// </summary>
	internal static GameObject Node(string name, Transform parent, float x = 0, float y = 0, float w = 100, float h = 100)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		RectTransform rt = (RectTransform)go.transform;
		rt.sizeDelta = new Vector2(w, h);
		rt.localPosition = new Vector3(x, y, 0);
		if (parent != null) {
			rt.SetParent(parent, false);
		}
		return go;
	}

	internal static GameObject Node(string name, GameObject parent, float x = 0, float y = 0, float w = 100, float h = 100)
	{
		// parent.transform needs a real object; roots go through the Transform overload, which is
		// why Canvas and Prefabs cast null.
		return Node(name, parent.transform, x, y, w, h);
	}

	internal static T Add<T>(string name, GameObject parent, float x = 0, float y = 0, float w = 100, float h = 100) where T : Component
	{
		return Node(name, parent, x, y, w, h).AddComponent<T>();
	}

	internal static Text Label(string name, GameObject parent, string text = "")
	{
		Text label = Add<Text>(name, parent);
		label.text = text;
		return label;
	}

	internal static Button Tap(string name, GameObject parent, UnityAction action)
	{
		Button button = Add<Button>(name, parent);
		// Each button gets exactly one listener, the action passed in.
		button.onClick.AddListener(action);
		return button;
	}

	internal static Image Picture(string name, GameObject parent, string sprite = null, float x = 0, float y = 0, float w = 100, float h = 100)
	{
		Image image = Add<Image>(name, parent, x, y, w, h);
		// Each named sprite is a new blank sprite; with no name the image stays spriteless and the
		// host's screen listing skips it.
		image.sprite = sprite == null ? null : new Sprite(sprite);
		return image;
	}

	internal static Sprite[] Sprites(params string[] names)
	{
		// Order is kept: Sprites("SoundOff", "SoundOn") puts SoundOff at index 0.
		return Array.ConvertAll(names, n => new Sprite(n));
	}

	/// <summary>
	/// Each event: the bool that starts the clip (null: the clip that plays at start), its length,
	/// and the message its end sends.
	/// </summary>
	internal static Animator Animated(GameObject go, params object[] events)
	{
		Animator animator = go.AddComponent<Animator>();
		// Arguments are read three at a time, so their count must be a multiple of three, and each
		// length must be a boxed float: 2f works, while a plain 2 is a boxed int and the (float)
		// cast throws.
		for (int i = 0; i < events.Length; i += 3) {
			animator.AddEvent((string)events[i], (float)events[i + 1], (string)events[i + 2]);
		}
		return animator;
	}

	/// <summary>
	/// A dialog prefab with its script; "dismiss" slides it out and its clip's end sends
	/// DismissAnimationDone.
	/// </summary>
	internal static T Dialog<T>(string name, GameObject prefabs) where T : Component
	{
		GameObject dialog = Node(name, prefabs);
		// Every dialog built this way gets the same 0.3-second dismiss clip.
		Animated(dialog, "dismiss", 0.3f, "DismissAnimationDone");
		return dialog.AddComponent<T>();
	}

	/// <summary>
	/// Built inactive and turned on once whole, so Awake sees the fields set as in a loaded scene.
	/// </summary>
	internal static GameObject Canvas(string name)
	{
		GameObject canvas = Node(name, (Transform)null, 0, 0, 1024, 768);
		canvas.SetActive(false);
		return canvas;
	}

	/// <summary>
	/// Prefabs are assets, not scene objects: they sit under an inactive holder.
	/// </summary>
	internal static GameObject Prefabs()
	{
		// An inactive root also keeps the host's Visible walk from listing prefabs.
		GameObject prefabs = Node("Prefabs", (Transform)null);
		prefabs.SetActive(false);
		return prefabs;
	}

	static void Loading()
	{
		// Each manager and the loading script get their own active root object named after the
		// type, LoadingSceneScript added last; no canvas is built.
		foreach (Type type in new[] { typeof(StorageManager), typeof(ParseManager), typeof(FacebookManager), typeof(PlayerManager),
			typeof(SystemInfoManager), typeof(UnityAnalyticsIntegration), typeof(LoadingSceneScript) }) {
			Component c = new GameObject(type.Name).AddComponent(type);
			// Only the analytics component needs a field set, right after it is added.
			if (c is UnityAnalyticsIntegration) {
				((UnityAnalyticsIntegration)c).appId = "rummy-analytics";
			}
		}
	}

	static void Welcome()
	{
		GameObject canvas = Canvas("Welcome");
		GameObject prefabs = Prefabs();
		WelcomeSceneScript script = canvas.AddComponent<WelcomeSceneScript>();
		// false leaves out the Forfeit and MainMenu buttons.
		script.sideMenuPrefab = SideMenu(prefabs, false);
		script.facebookButton = Tap("Connect", canvas, script.FacebookConnectSelected);
		script.guestButton = Tap("Guest", canvas, script.GuestSelected);
		Tap("Menu", canvas, script.MenuButtonSelected);
		canvas.SetActive(true);
	}

	static void MainMenu()
	{
		GameObject canvas = Canvas("MainMenu");
		GameObject prefabs = Prefabs();
		MainMenuScript script = canvas.AddComponent<MainMenuScript>();
		script.playerInfo = PlayerInfo(canvas, "", false);
		// The player info node gets a Button so tapping PlayerInfo reaches PlayerInfoTapped; the
		// empty prefix gives plain names here.
		script.playerInfo.gameObject.AddComponent<Button>().onClick.AddListener(script.playerInfo.PlayerInfoTapped);
		script.scrollSuface = Node("Cards", canvas).transform;
		script.sideMenuPrefab = SideMenu(prefabs, false);
		script.statisticsPrefab = Statistics(prefabs);
		script.singlePlayerOptionsPrefab = Options(prefabs);
		Tap("Menu", canvas, script.MenuButtonSelected);
		canvas.SetActive(true);
	}

	/// <summary>
	/// The player's cameo, name, level and progress bar; the node's animator turns the loading
	/// overlay.
	/// </summary>
	internal static PlayerInfoNode PlayerInfo(GameObject parent, string prefix, bool animated)
	{
		// The prefix keeps copies apart, e.g. Statistics gives StatisticsPlayerInfo and
		// StatisticsLevelBar.
		PlayerInfoNode node = Add<PlayerInfoNode>(prefix + "PlayerInfo", parent);
		node.gameObject.AddComponent<Animator>();
		node.animatedUpdates = animated;
		node.playerImage = Picture(prefix + "Cameo", node.gameObject);
		node.overlayImage = Picture(prefix + "Overlay", node.gameObject);
		node.nameLabel = Label(prefix + "PlayerName", node.gameObject);
		node.levelLabel = Label(prefix + "Level", node.gameObject);
		// Only the level bar starts with a sprite, so of these pictures it alone shows in the
		// host's screen dump until others are assigned, its x scale read as fill.
		node.fillImage = Picture(prefix + "LevelBar", node.gameObject, "Bar");
		return node;
	}

	internal static Transform SideMenu(GameObject prefabs, bool inGame)
	{
		// The in-game menu is named GameMenu, the other SideMenu.
		GameMenuScene script = Dialog<GameMenuScene>(inGame ? "GameMenu" : "SideMenu", prefabs);
		GameObject menu = script.gameObject;
		// Each side menu builds its own statistics and instructions prefabs.
		script.statisticsPrefab = Statistics(prefabs);
		script.instructionsPrefab = Instructions(prefabs);
		script.soundImage = Picture("SoundImage", menu).transform;
		// soundSprites runs off then on; speedSprites runs Normal, Fast, Zippy, Leisurely.
		script.soundSprites = Sprites("SoundOff", "SoundOn");
		script.speedImage = Picture("SpeedImage", menu).transform;
		script.speedSprites = Sprites("Normal", "Fast", "Zippy", "Leisurely");
		Tap("Sound", menu, script.ToggleSounds);
		Tap("Speed", menu, script.ToggleGameSpeed);
		Tap("Statistics", menu, script.StatisticsTapped);
		Tap("Rules", menu, script.InstructionsTapped);
		if (inGame) {
			Tap("Forfeit", menu, script.ForfeitTapped);
			Tap("MainMenu", menu, script.ReturnToMainTapped);
		}
		Tap("Close", menu, script.GameMenuDone);
		return menu.transform;
	}

	static Transform Statistics(GameObject prefabs)
	{
		// Built with Node, not Dialog, so this dialog has no dismiss clip.
		GameObject dialog = Node("StatisticsDialog", prefabs);
		StatisticsDialog script = dialog.AddComponent<StatisticsDialog>();
		script.scrollRect = Add<ScrollRect>("Scroll", dialog);
		script.playerInfo = PlayerInfo(dialog, "Statistics", false);
		script.facebookButton = Tap("StatisticsConnect", dialog, script.FacebookConnectTapped).transform;
		script.facebookError = Label("FacebookError", dialog);
		// One card per difficulty, named by the enum value, e.g. EasyGames or HardBestHand, all
		// under the scroll node.
		foreach (Difficulty d in new[] { Difficulty.Easy, Difficulty.Medium, Difficulty.Hard }) {
			StatisticsCard card = Add<StatisticsCard>(d + "Statistics", script.scrollRect.gameObject);
			card.difficulty = d;
			card.gamesPlayedLabel = Label(d + "Games", card.gameObject);
			card.gamesWonLabel = Label(d + "GamesWon", card.gameObject);
			card.gamesLostLabel = Label(d + "GamesLost", card.gameObject);
			card.handsPlayedLabel = Label(d + "Hands", card.gameObject);
			card.handsWonLabel = Label(d + "HandsWon", card.gameObject);
			card.handsLostLabel = Label(d + "HandsLost", card.gameObject);
			card.highScoreLabel = Label(d + "HighScore", card.gameObject);
			card.bestHandLabel = Label(d + "BestHand", card.gameObject);
			card.gamesChart = Chart(d + "GamesChart", card.gameObject);
			card.handsChart = Chart(d + "HandsChart", card.gameObject);
		}
		Tap("Done", dialog, script.DismissSelected);
		return dialog.transform;
	}

	static PieChart Chart(string name, GameObject parent)
	{
		PieChart chart = Add<PieChart>(name, parent);
		// Charts start at 50/50 green and red, so the host shows 50% 50% until a script replaces
		// data.
		chart.data = new[] { new ChartDatum { percent = 50, color = new Color(0, 1, 0) }, new ChartDatum { percent = 50, color = new Color(1, 0, 0) } };
		return chart;
	}

	static Transform Instructions(GameObject prefabs)
	{
		GameObject dialog = Node("InstructionsDialog", prefabs);
		InstructionsDialog script = dialog.AddComponent<InstructionsDialog>();
		script.scrollRect = Add<ScrollRect>("Scroll", dialog);
		script.contentPage = (RectTransform)Node("Content", script.scrollRect.gameObject, 0, 0, 600, 400).transform;
		// One tab per InstructionsType name; the actions array below is indexed alongside, in the
		// order Overview, Scoring, GamePlay, Credits, so it must line up with the enum's order and
		// count.
		string[] tabs = Enum.GetNames(typeof(InstructionsType));
		script.selectedImages = new Transform[tabs.Length];
		script.pages = new Transform[tabs.Length];
		UnityAction[] actions = { script.OverviewSelected, script.ScoringSelected, script.GamePlaySelected, script.CreditsSelected };
		for (int i = 0; i < tabs.Length; i++) {
			Tap(tabs[i], dialog, actions[i]);
			script.selectedImages[i] = Picture(tabs[i] + "Tab", dialog, "Selected").transform;
			// Pages hang under the inactive prefabs holder, each switched off, and page i is 300 +
			// 200*i tall: the third is 700.
			GameObject page = Node(tabs[i] + "Page", prefabs, 0, 0, 600, 300 + 200 * i);
			page.SetActive(false);
			Label("Page", page, tabs[i]);
			script.pages[i] = page.transform;
		}
		Tap("Done", dialog, script.DismissSelected);
		return dialog.transform;
	}

	/// <summary>
	/// The main menu's cards: the saved game's card and one per difficulty, each with its button.
	/// </summary>
	static Transform Options(GameObject prefabs)
	{
		// The options holder starts inactive as well as sitting under the prefabs holder.
		GameObject options = Node("Options", prefabs);
		options.SetActive(false);
		GameTypeOptions script = options.AddComponent<GameTypeOptions>();
		MainMenuScrollManager scroll = options.AddComponent<MainMenuScrollManager>();
		ResumeGameMenuCard resume = Add<ResumeGameMenuCard>("ResumeCard", options);
		resume.baseImage = Picture("ResumeImage", resume.gameObject);
		// Resume sprites have four entries through Expert, one more than the three difficulty
		// cards below.
		resume.difficultySprites = Sprites("Easy", "Medium", "Hard", "Expert");
		resume.labelImage = Picture("ResumeLabel", resume.gameObject);
		resume.labelSprites = Sprites("EasyGame", "MediumGame", "HardGame", "ExpertGame");
		resume.playerLabel = Label("ResumePlayerScore", resume.gameObject);
		resume.opponentLabel = Label("ResumeOpponentScore", resume.gameObject);
		Tap("Resume", resume.gameObject, script.ResumeGameTapped);
		// Slot 0 is the resume card; slots 1 to 3 are filled by the loop.
		scroll.mainMenuCards = new RectTransform[4];
		scroll.mainMenuCards[0] = (RectTransform)resume.transform;
		UnityAction[] actions = { script.StartNewEasyGame, script.StartNewMediumGame, script.StartNewHardGame };
		for (int i = 0; i < actions.Length; i++) {
			// (Difficulty)i takes the enum's first three values, paired in order with the three
			// start actions.
			Difficulty d = (Difficulty)i;
			GameMenuCard card = Add<GameMenuCard>(d + "Card", options);
			card.difficulty = d;
			card.baseImage = Picture(d + "Image", card.gameObject);
			card.neverPlayedSprite = new Sprite("NeverPlayed");
			card.statsSprite = new Sprite("Played");
			card.neverPlayedLayer = Node(d + "NeverPlayed", card.gameObject).transform;
			card.gameStatsLayer = Node(d + "Stats", card.gameObject).transform;
			card.pieChart = Chart(d + "Chart", card.gameStatsLayer.gameObject);
			card.wonLabel = Label(d + "Wins", card.gameStatsLayer.gameObject);
			card.lostLabel = Label(d + "Losses", card.gameStatsLayer.gameObject);
			// The button is named after the difficulty, e.g. Easy.
			Tap(d.ToString(), card.gameObject, actions[i]);
			scroll.mainMenuCards[i + 1] = (RectTransform)card.transform;
		}
		return options.transform;
	}
}
