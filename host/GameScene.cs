// The host's GameScene builder: the play surface with GameView and its fans, targets and highlights,
// the card factory with its card and face prefabs, and the dialogs the game opens.
using System;
using Rummy500;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Builds the game scene in a fixed order: the canvas and the prefabs holder start inactive,
	/// the card factory is added before any surface, every GameView and GameSceneScript field is
	/// filled, and the canvas is switched on only at the very end.
	/// </summary>
	static void Game()
	{
		GameObject canvas = Canvas("Game");
		GameObject prefabs = Prefabs();
		GameSceneScript script = canvas.AddComponent<GameSceneScript>();
		// The CardFactory lands on the canvas itself, next to GameSceneScript, while its card and
		// face prefabs go under the inactive prefabs holder.
		CardFactories(canvas, prefabs);

		GameObject surface = Node("PlaySurface", canvas, 0, 0, 2000, 1000);
		GameView view = Add<GameView>("Table", surface, 0, 0, 2000, 1000);
		GameObject table = view.gameObject;
		script.gameViewTransform = view.transform;

		GameObject references = Node("References", table);
		view.referencePositions = references.transform;
		// In each two-entry array on the view, index 0 is the player's side and index 1 the
		// opponent's; the player's pieces sit below the centre (negative y), the opponent's above.
		view.dealLocations = new[] { Node("PlayerDeal", references, -800, -200).transform, Node("OpponentDeal", references, -800, 200).transform };
		// Fan arguments are name, parent, x, y, width, spacing and scale: the opponent's hand gets
		// half the spacing (20 against 40) and 0.7 scale.
		view.playerHandTransforms = new[] { Fan("PlayerHand", table, 0, -400, 1000, 40, 1).transform, Fan("OpponentHand", table, 0, 400, 1000, 20, 0.7f).transform };
		view.playerInfoTransforms = new[] { Info("Player", table, -850, -400), Info("Opponent", table, -850, 400) };
		view.meldTableTransforms = new[] { MeldTable("PlayerMelds", table, prefabs, -200), MeldTable("OpponentMelds", table, prefabs, 200) };

		// The draw, meld and joker surfaces are plain child nodes of the table; each groups the
		// pieces of one mode and is handed to the view as a transform.
		GameObject draw = Node("DrawSurface", table);
		view.drawModeSurface = draw.transform;
		view.deckLocation = Fan("Deck", draw, -800, 0, 120, 0, 1).transform;
		// The discard pile is left-aligned in a 600-wide fan centred at x -350, so its frame spans
		// -650 to -50.
		view.drawDiscardLocation = Fan("DiscardPile", draw, -350, 0, 600, 30, 1, CardLibrary.CardAlignment.Left).transform;
		view.deckImage = Picture("DeckImage", table, "CardBack", 0, 0, 100, 140).transform;

		GameObject meld = Node("MeldSurface", table);
		view.meldModeSurface = meld.transform;
		view.discardLocation = Fan("Discards", meld, -350, 0, 600, 30, 1, CardLibrary.CardAlignment.Left).transform;
		// The discard drop area copies the Discards fan's position and width, so it covers the
		// same strip.
		view.meldDiscardImage = Node("Discard", meld, -350, 0, 600, 160).transform;
		view.baseMeldImage = Node("MeldArea", meld, 500, 0, 700, 160).transform;
		view.meldFanTransform = Fan("MeldLine", meld, 500, 0, 700, 40, 1).transform;
		view.commitButton = Tap("Commit", meld, view.CommitButtonTapped).transform;
		view.recallButton = Tap("Recall", meld, view.RecallButtonTapped).transform;

		GameObject joker = Node("JokerSurface", table);
		view.jokerSelectionSurface = joker.transform;
		view.jokerFanController = Fan("Joker", joker, 200, 0, 120, 40, 1);
		view.possibilitiesFanController = Fan("Choices", joker, 500, 0, 400, 110, 1);
		view.remainderFanController = Fan("Remainder", joker, 850, 0, 300, 40, 1);

		// Each highlight is 20 wider than what it frames (deck fan 120 to 140, discard 600 to 620,
		// hand 1000 to 1020, meld area 700 to 720) and 180 tall against the fans' 160; the joker
		// highlight reuses the meld area's frame.
		view.deckHighlight = Highlight("DeckHighlight", table, -800, 0, 140);
		view.discardHighlight = Highlight("DiscardHighlight", table, -350, 0, 620);
		view.handHighlight = Highlight("HandHighlight", table, 0, -400, 1020);
		view.meldAreaHighlight = Highlight("MeldAreaHighlight", table, 500, 0, 720);
		view.meldDiscardHighlight = Highlight("DiscardTargetHighlight", table, -350, 0, 620);
		view.jokerHighlight = Highlight("JokerHighlight", table, 500, 0, 720);

		// Menu and Hint sit on the canvas, outside the play surface, and the host's tap command
		// finds them by these names.
		Tap("Menu", canvas, script.MenuButtonTapped);
		Tap("Hint", canvas, script.HintButtonTapped);
		script.gameMenuPrefab = SideMenu(prefabs, true);
		script.roundOverPrefab = RoundOver(prefabs);
		script.handOverPrefab = ScoreCard<ScoreCardScene>("ScoreCard", prefabs).transform;
		script.gameOverPrefab = GameOver(prefabs);
		script.forfeitPrefab = Forfeit(prefabs);
		canvas.SetActive(true);
	}

	/// <summary>
	/// Every fan is 160 tall with compactToFit turned on; only width, spacing, scale and alignment
	/// vary, alignment defaulting to Center.
	/// </summary>
	static CardFanController Fan(string name, GameObject parent, float x, float y, float w, float spacing, float scale, CardLibrary.CardAlignment alignment = CardLibrary.CardAlignment.Center)
	{
		CardFanController fan = Add<CardFanController>(name, parent, x, y, w, 160);
		fan.spacing = spacing;
		fan.cardScale = scale;
		fan.alignment = alignment;
		fan.compactToFit = true;
		return fan;
	}

	static Animator Highlight(string name, GameObject parent, float x, float y, float w)
	{
		return Add<Animator>(name, parent, x, y, w, 180);
	}

	/// <summary>
	/// The side name prefixes each node, so Player gives PlayerInfo, PlayerName, PlayerScore,
	/// PlayerDeadwood and PlayerMeld; the four labels start empty.
	/// </summary>
	static Transform Info(string side, GameObject parent, float x, float y)
	{
		PlayerInfo info = Add<PlayerInfo>(side + "Info", parent, x, y);
		info.playerName = Label(side + "Name", info.gameObject);
		info.scoreLabel = Label(side + "Score", info.gameObject);
		info.deadwoodLabel = Label(side + "Deadwood", info.gameObject);
		info.meldLabel = Label(side + "Meld", info.gameObject);
		return info.transform;
	}

	static Transform MeldTable(string name, GameObject parent, GameObject prefabs, float y)
	{
		MeldTableView table = Add<MeldTableView>(name, parent, 0, y, 1400, 180);
		// Strips Melds from the name: PlayerMelds gives Player, which then prefixes the meld
		// prefab and its fan.
		string side = name.Replace("Melds", "");
		// The meld view is built under the inactive prefabs holder rather than in the table, so it
		// stays out of the visible hierarchy; each side gets a prefab of its own.
		MeldView view = Add<MeldView>(side + "Meld", prefabs, 0, 0, 300, 160);
		view.cardSurface = Node("Surface", view.gameObject).transform;
		view.cardFan = Fan(side + "MeldCards", view.gameObject, 0, 0, 300, 25, 0.6f);
		view.scoreImage = Node("Badge", view.gameObject).transform;
		view.scoreLabel = Label(side + "MeldScore", view.scoreImage.gameObject);
		table.meldViewPrefab = view.transform;
		table.highlightPrefab = Add<Animator>("MeldHighlight", prefabs).transform;
		return table.transform;
	}

	/// <summary>
	/// The card prefab (100x140: back, front, shadows, the x button and a collider) and a blank
	/// face prefab for every rank of every suit and both jokers.
	/// </summary>
	static void CardFactories(GameObject canvas, GameObject prefabs)
	{
		CardFactory factory = canvas.AddComponent<CardFactory>();
		GameObject card = Node("Card", prefabs, 0, 0, 100, 140);
		card.AddComponent<BoxCollider2D>();
		CardController controller = card.AddComponent<CardController>();
		controller.cardBack = Picture("Back", card, "CardBack", 0, 0, 100, 140);
		controller.cardFront = Picture("Front", card, "CardFront", 0, 0, 100, 140);
		controller.cardFaceShadow = Picture("FaceShadow", card, null, 0, 0, 100, 140);
		controller.groupShadow = Picture("GroupShadow", card, null, 0, 0, 100, 140);
		controller.xButton = Node("X", card).transform;
		controller.cardFace = Node("Face", card).transform;
		factory.cardPrefab = card.transform;
		// Sprite arrays keep the order given: group fronts are player then opponent, shadows run
		// hearts, diamonds, spades, clubs, and the joker shadow is listed twice, once per joker
		// face.
		factory.cardGroupFronts = Sprites("PlayerGroup", "OpponentGroup");
		factory.cardShadows = Sprites("HeartsShadow", "DiamondsShadow", "SpadesShadow", "ClubsShadow");
		factory.jokerShadows = Sprites("JokerShadow", "JokerShadow");
		// Array.ConvertAll over a new array of count nulls only serves to run the builder count
		// times; each run makes a separate face node with one Pips picture whose sprite is named
		// after the suit, so every rank of a suit gets a sprite of the same name.
		Func<string, int, Transform[]> faces = (suit, count) => Array.ConvertAll(new Transform[count], t => {
			GameObject face = Node("Face", prefabs, 0, 0, 100, 140);
			Picture("Pips", face, suit, 0, 0, 100, 140);
			return face.transform;
		});
		factory.heartsFaces = faces("Hearts", 13);
		factory.spadesFaces = faces("Spades", 13);
		factory.diamondFaces = faces("Diamonds", 13);
		factory.clubsFaces = faces("Clubs", 13);
		factory.jokerFaces = faces("Joker", 2);
	}

	static Transform RoundOver(GameObject prefabs)
	{
		GameObject banner = Node("RoundOver", prefabs);
		RoundOverNotification script = banner.AddComponent<RoundOverNotification>();
		// Events come in triples: the start clip runs 2 seconds and its end sends
		// DismissAnimationDone, so the banner clears itself; setting skip plays a 0.2-second clip
		// that sends the same message sooner.
		Animated(banner, null, 2f, "DismissAnimationDone", "skip", 0.2f, "DismissAnimationDone");
		script.notificationText = Label("Banner", banner, "Round Over");
		Tap("Skip", banner, script.DoneButtonTapped);
		return banner.transform;
	}

	/// <summary>
	/// The score card: a row per round, the totals, and the continue button.
	/// </summary>
	static T ScoreCard<T>(string name, GameObject prefabs) where T : ScoreCardScene
	{
		T script = Dialog<T>(name, prefabs);
		GameObject dialog = script.gameObject;
		script.headerLabel = Label("Header", dialog);
		// Six rows, each with three labels named by round number (Round1, PlayerRound1,
		// OpponentRound1 up to Round6); the three arrays are parallel, index i holding round i+1.
		const int rows = 6;
		script.roundLabels = new Text[rows];
		script.playerLabels = new Text[rows];
		script.opponentLabels = new Text[rows];
		for (int i = 0; i < rows; i++) {
			script.roundLabels[i] = Label("Round" + (i + 1), dialog);
			script.playerLabels[i] = Label("PlayerRound" + (i + 1), dialog);
			script.opponentLabels[i] = Label("OpponentRound" + (i + 1), dialog);
		}
		script.totalLabels = new[] { Label("PlayerTotal", dialog), Label("OpponentTotal", dialog) };
		Tap("Continue", dialog, script.ContinueTapped);
		return script;
	}

	static Transform GameOver(GameObject prefabs)
	{
		GameOverScene script = ScoreCard<GameOverScene>("GameOver", prefabs);
		GameObject dialog = script.gameObject;
		script.wonImage = Picture("Result", dialog).transform;
		script.gameOverImages = Sprites("Lost", "Won");
		script.gameOverParticles = Node("Particles", dialog);
		_ParticleSystem particles = script.gameOverParticles.AddComponent<_ParticleSystem>();
		particles._View = new Vector2(1024, 768);
		for (int i = 0; i < 3; i++) {
			_Particle particle = Add<Image>("Particle", script.gameOverParticles).gameObject.AddComponent<_Particle>();
			particle._speed = 4;
			particle._life = 60;
			particle._sizer = 0.5f;
			particle._start_randomizer = 10;
		}
		script.xpLabel = Label("Experience", dialog);
		// The GameOver prefix gives names such as GameOverPlayerInfo and GameOverLevelBar,
		// distinct from the statistics and main menu copies; this one animates its updates.
		script.playerInfo = PlayerInfo(dialog, "GameOver", true);
		// A button name of its own keeps the host's tap command, which takes the last visible
		// match, from hitting another Connect button.
		script.facebookButton = Tap("GameOverConnect", dialog, script.FacebookConnectTapped).transform;
		Tap("Share", dialog, script.ShareButtonTapped);

		LevelUpAlert alert = Dialog<LevelUpAlert>("LevelUp", prefabs);
		GameObject levelUp = alert.gameObject;
		alert.levelLabel = Label("NewLevel", levelUp);
		Tap("LevelUpContinue", levelUp, alert.ContinueSelected);
		script.levelUpPrefab = levelUp.transform;

		FacebookEnableAlert prompt = Dialog<FacebookEnableAlert>("FacebookPrompt", prefabs);
		GameObject connect = prompt.gameObject;
		Label("Prompt", connect, "Connect to Facebook?");
		Tap("NoThanks", connect, prompt.NoThanksSelected);
		Tap("PromptConnect", connect, prompt.ConnectSelected);
		script.facebookConnectPrefab = connect.transform;
		return dialog.transform;
	}

	static Transform Forfeit(GameObject prefabs)
	{
		// The question is fixed text, and the two buttons call the dialog script directly.
		ForfeitAlertDialog script = Dialog<ForfeitAlertDialog>("ForfeitDialog", prefabs);
		GameObject dialog = script.gameObject;
		Label("Question", dialog, "Forfeit this game?");
		Tap("ConfirmForfeit", dialog, script.ForfeitSelected);
		Tap("Cancel", dialog, script.CancelSelected);
		return dialog.transform;
	}
}
