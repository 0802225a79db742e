/*
 * Runs a single-player Rummy 500 scene by keeping a RummyBoard and a GameView in step. Start loads
 * a saved board or creates and saves a new one. ApplyCurrentStage then dispatches on the board's
 * stage. Moves from the human (through the view) and from the ComputerPlayer both go through
 * MakeMove, which updates the board and then the view. The view's move-completed event calls
 * ApplyCurrentStage again, so each finished animation moves the game on. Hand and game endings
 * open dialog prefabs, and hasGameOver makes sure the game-over dialog appears at most once.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Rummy500;

public class GameSceneScript : MonoBehaviour 
{
	[Header("Prefabs")]
	public Transform handOverPrefab;
	public Transform gameOverPrefab;
	public Transform gameMenuPrefab;
	public Transform roundOverPrefab;
	public Transform forfeitPrefab;

	[Header("Game View")]
	public Transform gameViewTransform;

	private ComputerPlayer computerPlayer;
	private GameView gameView;
	private RummyBoard board;
	/// <summary>
	/// Set when the game-over dialog is created, and checked by both game-over methods, so a
	/// forfeit followed by a hand ending cannot open a second dialog.
	/// </summary>
	private bool hasGameOver;

	void Start ()
	{
		gameView = gameViewTransform.GetComponent<GameView>();		
		// This callback keeps the game loop going: without it, play would stop after the first
		// animated move.
		gameView.GameViewMoveCompleted += () => 
		{
			MoveAnimationCompleted();
		};
		gameView.GameViewShowHandSummary += () =>
		{
			// EndHand runs before the stage check because this is where the board can switch to
			// GameOver.
			board.EndHand();

			if (board.Stage == GameStage.GameOver)
			{
				ShowGameOverDialog();
			}
			else
			{
				ShowHandSummaryDialog();
			}
		};
		// Human moves from the view use the same path as computer moves.
		gameView.MoveHandler += MakeMove;

		bool wasSaved = GameAccessLayer.GetLoadSavedGame();
		// The saved board is only null-checked here; LoadSavedGame fetches it again.
		RummyBoard savedBoard = (wasSaved) ? GameAccessLayer.SavedGame(GameType.Single) : null;

		if (wasSaved && savedBoard != null)
		{
			StartCoroutine(LoadSavedGame());
		}
		else
		{
			StartCoroutine(StartNewGame());
		}
	}

	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			MenuButtonTapped();
		}
	}

	public void HintButtonTapped()
	{
		if (board.Stage == GameStage.Draw)
		{
			// Hints reuse the computer's move search, but the result is shown by the view instead
			// of being applied.
			StartCoroutine(computerPlayer.ComputeDrawMove(board, (DrawMove move) => gameView.DisplayDrawMoveHint(move)));
		}
		else if (board.Stage == GameStage.Meld || board.Stage == GameStage.MeldDiscard)
		{
			StartCoroutine(computerPlayer.ComputeMeldMove(board, (Move move) => gameView.DisplayMeldMoveHint(move)));
		}
	}

	public void MenuButtonTapped()
	{
		SoundManager.PlaySound(Sounds.ButtonTap);
		// create the modal game menu
		Transform newMenu = Instantiate(gameMenuPrefab) as Transform;
		GameMenuScene menuScript = newMenu.GetComponent<GameMenuScene>();
		// With worldPositionStays false, the dialog keeps its prefab-local layout under this scene
		// object.
		newMenu.SetParent(transform, false);

		menuScript.DialogDone += () => {
			DestroyObject(newMenu.gameObject);
		};

		menuScript.ReturnToMain += () => {
			DestroyObject(newMenu.gameObject);
			ReturnToMain();
		};

		// Forfeiting opens a separate confirmation dialog on top; the menu itself is not destroyed
		// here.
		menuScript.ForfeitSelected += () => {
			Transform newForfeitDialog = Instantiate(forfeitPrefab) as Transform;
			ForfeitAlertDialog forfeitScript = newForfeitDialog.GetComponent<ForfeitAlertDialog>();

			newForfeitDialog.SetParent(transform, false);

			forfeitScript.ForfeitAccepted += () => {
				DestroyObject(newForfeitDialog.gameObject);

				// A forfeit goes straight to the final dialog and skips the round-over
				// notification.
				board.ForfeitForPlayer(PlayerId.One);
				ShowGameOverDialogInternal();
			};

			forfeitScript.ForfeitCanceled += () => {
				DestroyObject(newForfeitDialog.gameObject);
			};
		};
	}

	private void ReturnToMain()
	{
		Application.LoadLevel("MainMenu");
	}
	
	private IEnumerator LoadSavedGame()
	{
		// The zero-second wait delays setup until after Start has returned.
		yield return new WaitForSeconds(0f);

		board = GameAccessLayer.SavedGame(GameType.Single);

		gameView.LoadGame(board);
		
		computerPlayer = new ComputerPlayer(board);
		computerPlayer.Move += MakeMove;

		AnalyticsManager.Log_Nav_MainMenuResume(board);

		ApplyCurrentStage();
	}

	private IEnumerator StartNewGame()
	{
		yield return new WaitForSeconds(0f);

		board = new RummyBoard(new RummyConfiguration());
		// The new board is saved before any move is played.
		board.SaveGame();

		gameView.LoadGame(board);
		
		computerPlayer = new ComputerPlayer(board);
		computerPlayer.Move += MakeMove;

		AnalyticsManager.Log_Nav_MainMenuNewGame(board.Config);

		StartGame();
	}

	private void StartGame()
	{
		ApplyCurrentStage();
	}

	/// <summary>
	/// Central dispatch on the board's stage; Deal and UpTurn apply their move directly, while
	/// Draw and Meld wait on the computer or the player.
	/// </summary>
	private void ApplyCurrentStage()
	{
		// Deal and UpTurn moves come from the board's own calls and are passed only to the view,
		// not to board.ApplyMove. The view's completion event then re-enters this method.
		if (board.Stage == GameStage.Deal)
		{
			DealMove deal = board.StartNewHand();
			gameView.ApplyMove(deal);
		}
		else if (board.Stage == GameStage.UpTurn)
		{
			UpturnMove upturn = board.DiscardUpturnCard();
			gameView.ApplyMove(upturn);
		}
		else if (board.Stage == GameStage.Draw)
		{
			ApplyDrawStage();
		}
		else if (board.Stage == GameStage.Meld || board.Stage == GameStage.MeldDiscard)
		{
			ApplyMeldStage();
		}
		else if (board.Stage == GameStage.HandOver)
		{
			// Nothing else happens here until the view raises GameViewShowHandSummary, which ends
			// the hand.
			gameView.DisplayHandOver();
		}
		else if (board.Stage == GameStage.GameOver)
		{
			ShowGameOverDialog();
		}
	}
	
	private void ApplyDrawStage()
	{
		if (board.CurrentPlayerType == PlayerType.Computer)
		{
			// When the computer's move is ready, it passes through MakeMove like a human move.
			StartCoroutine(computerPlayer.ComputeDrawMove(board, (DrawMove move) => MakeMove(computerPlayer, move)));
		}
		else
		{
			gameView.EnableMove();
		}
	}

	private void ApplyMeldStage()
	{
		if (board.CurrentPlayerType == PlayerType.Computer)
		{
			// computer turn, calculate move
			StartCoroutine(computerPlayer.ComputeMeldMove(board, (Move move) => MakeMove(computerPlayer, move)));
		}
		else
		{
			// user turn
			gameView.EnableMove();
		}
	}
	
	private void MoveAnimationCompleted()
	{
		ApplyCurrentStage();
	}
	
	private void MakeMove(object sender, Move move)
	{
		// The board is updated first, so the ApplyCurrentStage call triggered by the animation
		// finishing reads the new stage.
		board.ApplyMove(move);
		gameView.ApplyMove(move);
	}

	private void ShowHandSummaryDialog()
	{
		Transform handOverDialogTransform = Instantiate(roundOverPrefab) as Transform;
		RoundOverNotification notificationScript = handOverDialogTransform.GetComponent<RoundOverNotification>();

		handOverDialogTransform.SetParent(transform, false);

		// The hand ending takes two steps: a round-over notification, then the score card once the
		// notification is closed.
		notificationScript.NotificationDone += () => 
		{
			DestroyObject(handOverDialogTransform.gameObject);

			Transform newHandSummaryDialog = Instantiate(handOverPrefab) as Transform;
			ScoreCardScene newScript = newHandSummaryDialog.GetComponent<ScoreCardScene>();
			newHandSummaryDialog.SetParent(transform, false);

			newScript.LoadGameProgress(board);
			newScript.DialogDone += () =>
			{
				DestroyObject(newHandSummaryDialog.gameObject);
				// Running the stage after the summary is closed picks up the Deal of the next
				// hand.
				ApplyCurrentStage();
			};
		};
	}

	private void ShowGameOverDialogInternal()
	{
		// Callers can come from the hand-summary path or from a forfeit; only the first call
		// creates the dialog.
		if (!hasGameOver)
		{
			AnalyticsManager.Log_Game_GameOver(board, false, 0);

			Transform newGameOverDialog = Instantiate(gameOverPrefab) as Transform;
			GameOverScene newScript = newGameOverDialog.GetComponent<GameOverScene>();
			newGameOverDialog.SetParent(transform, false);

			newScript.LoadGameProgress(board);
			// The flag is set when the dialog opens, not when it closes, so repeat requests are
			// ignored while it is showing.
			hasGameOver = true;

			newScript.DialogDone += () =>
			{
				DestroyObject(newGameOverDialog.gameObject);
				ReturnToMain();
			};
		}
	}

	private void ShowGameOverDialog()
	{
		// This shares the hasGameOver guard, but the flag is set only later, inside
		// ShowGameOverDialogInternal.
		if (!hasGameOver)
		{
			Transform handOverDialogTransform = Instantiate(roundOverPrefab) as Transform;
			RoundOverNotification notificationScript = handOverDialogTransform.GetComponent<RoundOverNotification>();

			handOverDialogTransform.SetParent(transform, false);

			notificationScript.NotificationDone += () => 
			{
				DestroyObject(handOverDialogTransform.gameObject);
				ShowGameOverDialogInternal();
			};
		}
	}
}
