using System;

namespace Rummy500
{
	/// <summary>
	/// What the scenes know of the game in play: the saved board and the main menu's choice to
	/// resume it or start anew. Static fields outlive scene loads.
	/// </summary>
	public static class GameAccessLayer
	{
		public static bool IsFirstSession;

		private static GameType currentGame = GameType.Single;
		private static bool loadSavedGame = false;

		/// <summary>
		/// Runs the handler once StorageManager is ready: at once if it already is, else when it
		/// posts its initialized notification.
		/// </summary>
		public static void Initialize(Action handler)
		{
			if (StorageManager.IsReady())
			{
				handler();
			}
			else
			{
				NotificationManager.AddObserver(StorageManager.INITIALIZED_NOTIFICATION, delegate (Notification notification) {
					handler();
				});
			}
		}

		public static void UpdateCurrentGame(GameType type)
		{
			currentGame = type;
		}

		public static void UpdateLoadSavedGame(bool load)
		{
			loadSavedGame = load;
		}

		public static bool GetLoadSavedGame()
		{
			return loadSavedGame;
		}

		/// <summary>
		/// Null when no game is saved.
		/// </summary>
		public static RummyBoard SavedGame(GameType type)
		{
			return StorageManager.SavedGame;
		}

		public static void SaveGame(RummyBoard board)
		{
			StorageManager.SaveGame(board);
		}
	}
}
