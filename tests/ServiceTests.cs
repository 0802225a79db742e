/*
 * The tests run the program through Session, which starts the host process and types commands into
 * it. They then check three things: the screens it shows, the host's log, and the PlayerPrefs file
 * left in the session's folder. A session's graph file holds the Facebook account that sign-in
 * reads; when it is missing or lacks a profile, the tests expect sign-in to fail. Play flattens
 * mixed command lists, always uses seed 3 so runs repeat exactly, and splits the output into one
 * string per shown screen. The last test instead hosts the managers in-process through Engine,
 * setting the same environment variables and clearing them afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Facebook;
using UnityEngine;
using Xunit;

/// <summary>
/// Facebook sign-in, the game server, analytics and ads, on their stand-ins.
/// </summary>
public class ServiceTests
{
	/// <summary>
	/// The profile fragment under "me", used by Ann and by the last test's graph, which adds a
	/// "gold" product next to it.
	/// </summary>
	const string Me = "\"me\": {\"id\": \"7\", \"first_name\": \"Ann\", \"name\": \"Ann Lee\"}";

	const string Ann = "{" + Me + "}";

	/// <summary>
	/// Starts an Easy game and forfeits it from the side menu, leaving the game-over dialog up for
	/// the next command.
	/// </summary>
	static readonly string[] LoseByForfeit = { "tap Easy", "tap Menu", "tap Forfeit", "tap ConfirmForfeit" };

	static int Count(string text, string part)
	{
		// Escape makes the part match literally, so quotes and dots in JSON keys are not regex
		// syntax; matches are counted without overlap.
		return Regex.Matches(text, Regex.Escape(part)).Count;
	}

	/// <summary>
	/// The events waiting in PlayerPrefs for upload.
	/// </summary>
	static int Pending(Session s)
	{
		// Reads the raw prefs file, where each queued event carries this type name in its "$type",
		// as in the pending event the batching test writes.
		return Count(File.ReadAllText(s.PrefsPath), "Rummy500.GameEvent,");
	}

	static string[] Play(Session s, params object[] commands)
	{
		// Each command is a string or a string array spliced in place, so Play(s, "tap Guest",
		// LoseByForfeit) sends five lines.
		return Session.Shows(s.Play(3, commands.SelectMany(c => c as string[] ?? new[] { (string)c }).ToArray()));
	}

	[Fact]
	public void ConnectOnWelcomeSignsInAndLogsInToTheServerOrLeavesTheWelcomeScreenUp()
	{
		using (var failed = new Session()) {
			// No graph file was written, so sign-in fails and the welcome screen keeps both
			// buttons.
			Assert.StartsWith("WelcomeScene\n[Connect]\n[Guest]\n", Play(failed, "tap Connect", "show")[0]);
			Assert.Contains("Facebook Login email failed", failed.Log);
			// Nothing was chosen, so the next start welcomes the player again.
			Assert.StartsWith("WelcomeScene\n[Connect]\n[Guest]\n", Play(failed, "show")[0]);
		}
		using (var s = new Session()) {
			s.Graph(Ann);
			Assert.StartsWith("MainMenu\n[PlayerInfo]\nCameo: Picture\nPlayerName: \"Ann\"\n", Play(s, "tap Connect", "show")[0]);
			// The menu started while the profile was loading, so it showed "Loading..." first.
			Assert.True(s.Log.IndexOf("Ad: interstitial loaded") < s.Log.IndexOf("MyPictureCallback"));
			Assert.Contains("Upload succeeded", s.Log);
			// The 21 offline statistics, each queued and uploaded once with the login's fetch.
			Assert.Equal(1, Count(s.Log, "\"key\":\"Regular.Easy.GameCount\""));
			Assert.Equal(0, Pending(s));
			Assert.StartsWith("MainMenu\n", Play(s, "show")[0]);
		}
	}

	[Fact]
	public void ConnectInTheStatisticsAndGameOverDialogsHidesTheButtonOnlyOnSuccess()
	{
		using (var s = new Session()) {
			// Two Connect taps, first in statistics and then in game over; failed[0] and failed[1]
			// are the two shows that follow them.
			string[] failed = Play(s, "tap Guest", "tap PlayerInfo", "tap StatisticsConnect", "show", "tap Done",
				LoseByForfeit, "tap GameOverConnect", "show");
			Assert.Contains("[StatisticsConnect]", failed[0]);
			Assert.Contains("[GameOverConnect]", failed[1]);
			// One login error for each failed Connect tap.
			Assert.Equal(2, Count(s.Log, "Facebook Login Error"));
			s.Graph(Ann);
			string signedIn = Play(s, "tap PlayerInfo", "tap StatisticsConnect", "show")[0];
			Assert.DoesNotContain("[StatisticsConnect]", signedIn);
			Assert.Contains("StatisticsPlayerName: \"Ann\"", signedIn);
		}
	}

	[Fact]
	public void AStartAfterASignInSignsInAgainOrGoesOfflineAndRetriesTwoMinutesLater()
	{
		using (var s = new Session()) {
			s.Graph(Ann);
			s.Play(3, "tap Connect");
			string again = Play(s, "show")[0];
			Assert.Contains("Cameo: Picture\nPlayerName: \"Ann\"", again);
			// None migrated again.
			Assert.Equal(0, Pending(s));
			// Without the graph, the next start's sign-in fails. Waiting 121 seconds lets the
			// two-minute retry run and fail too, which explains "at least two" errors. The name
			// already shown survives from the earlier sign-in.
			File.Delete(s.GraphPath);
			string offline = Play(s, "show", "wait 121")[0];
			Assert.Contains("Overlay: ConnectionLost", offline);
			Assert.Contains("PlayerName: \"Ann\"", offline);
			Assert.True(Count(s.Log, "Facebook Login Error") >= 2);
		}
	}

	[Fact]
	public void SignedInEventsGoToTheServerInBatchesAndItsLargerStatisticsComeBack()
	{
		using (var s = new Session()) {
			s.Graph(Ann);
			// A high score of 120, recorded and still waiting for upload.
			File.WriteAllText(s.PrefsPath, JsonSerializer.Serialize(new Dictionary<string, string> {
				["localAppState"] = "{\"statistics\": {\"$type\": \"System.Collections.Generic.Dictionary`2[[System.String, System.Private.CoreLib],"
					+ "[System.Object, System.Private.CoreLib]], System.Private.CoreLib\", \"StatisticType.HighScore.Easy\": \"120\"}}",
				["pendingEvents"] = "[{\"$type\": \"Rummy500.GameEvent, Rummy500\", \"statistic\": 6, \"value\": 120}]" }));
			// shows[0] is the game-over dialog after GameOverConnect, and shows[1] is the
			// statistics screen. The five games that follow are each forfeited and continued while
			// signed in.
			string[] shows = Play(s, "tap Guest", LoseByForfeit, "tap GameOverConnect", "show", "tap Continue", "tap PlayerInfo", "show",
				"tap Done", Enumerable.Repeat(LoseByForfeit.Append("tap Continue"), 5).SelectMany(c => c).ToArray());
			Assert.DoesNotContain("[GameOverConnect]", shows[0]);
			Assert.Contains("GameOverPlayerName: \"Ann\"", shows[0]);
			// The login's fetch with the 21 migrated statistics, then the ten events of five games signed in.
			Assert.Equal(2, Count(s.Log, "Upload succeeded"));
			Assert.Equal(0, Pending(s));
			// The server counts the guest's lost game once, in the migrated total, and keeps the larger high score.
			Assert.Contains("EasyGamesLost: \"1\"", shows[1]);
			Assert.Contains("EasyHighScore: \"120\"", shows[1]);
		}
	}

	[Fact]
	public void GamesAndMenusLogAnalyticsAndEachGameStartsAfterAnAd()
	{
		using (var s = new Session()) {
			s.Play(3, "tap Guest", "tap Easy", "tap Menu", "tap MainMenu", "tap Resume", "tap Menu", "tap Forfeit", "tap ConfirmForfeit",
				"tap Continue", "tap Menu", "tap Statistics", "tap Done", "tap Menu", "tap Rules");
			// Each interstitial line becomes "Ad" and each analytics line its event name, giving
			// one ordered sequence; Multiline anchors matches to line starts.
			var seen = Regex.Matches(s.Log, "^(?:Ad: interstitial shown|Analytics event: (\\w+))", RegexOptions.Multiline)
				.Select(m => m.Groups[1].Success ? m.Groups[1].Value : "Ad");
			Assert.Equal(new[] { "Ad", "Nav_MainMenuNewGame", "Game_MainMenu", "Ad", "Nav_MainMenuResume", "Game_GameOver",
				"Nav_SideMenuStatistics", "Nav_SideMenuRules" }, seen);
		}
	}

	[Fact]
	public void FacebookManagerSharesAScreenShotFetchesPurchasesAndSignsOut()
	{
		// A folder of its own, since this test does not use Session.
		string folder = Directory.CreateTempSubdirectory("facebook").FullName;
		string graph = Path.Combine(folder, "graph.json");
		File.WriteAllText(graph, "{" + Me + ", \"gold\": {\"id\": \"gold\", \"title\": \"Gold\", "
			+ "\"data\": {\"plural_title\": \"Golds\", \"price\": [{\"amount\": 0.99, \"currency\": \"USD\"}]}}}");
		Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(folder, "prefs.json"));
		Environment.SetEnvironmentVariable("FACEBOOK_GRAPH", graph);
		try {
			Engine.Reset();
			// Each manager gets its own GameObject after Engine.Reset, so none carries state from
			// an earlier run.
			foreach (Type type in new[] { typeof(StorageManager), typeof(ParseManager), typeof(FacebookManager), typeof(PlayerManager) }) {
				new GameObject(type.Name).AddComponent(type);
			}
			// A profile that fails to load ends that sign-in, so the next one runs.
			string account = File.ReadAllText(graph);
			FacebookManager.Signin(e => { });
			// The graph is emptied before the engine runs, so the pending profile load fails; it
			// is restored before LoginWithFacebook.
			File.WriteAllText(graph, "{}");
			Engine.RunUntilIdle(10);
			File.WriteAllText(graph, account);
			// A non-null starting value, so Assert.Null shows the callback really ran and reported
			// no error.
			string error = "none";
			PlayerManager.LoginWithFacebook(e => error = e);
			Engine.RunUntilIdle(10);
			Assert.Null(error);

			// Posting needs publish_actions, which ShareScreenShot asks for first.
			bool shared = false;
			FacebookManager.ShareScreenShot("Won", new Texture2D(4, 4), ok => shared = ok);
			List<FacebookPurchase> purchases = null, unknown = null;
			string unknownError = null;
			FacebookManager.FetchPurchaseData(new[] { "gold" }, (e, p) => purchases = p);
			// "lead" is not in the graph, so this fetch reports an error and no list, while the
			// "gold"-only fetch succeeds.
			FacebookManager.FetchPurchaseData(new[] { "gold", "lead" }, (e, p) => { unknownError = e; unknown = p; });
			Engine.RunUntilIdle(10);
			Assert.True(shared);
			FacebookPurchase gold = purchases.Single();
			Assert.Equal(new object[] { "gold", "Gold", "Golds", 0.99f, "USD" }, new object[] { gold.id, gold.title,
				gold.purchaseData.pluralTitle, gold.purchaseData.prices[0].amount, gold.purchaseData.prices[0].currency });
			Assert.NotNull(unknownError);
			Assert.Null(unknown);

			int told = 0;
			// Signout is expected to post USER_STATE_UPDATED exactly once.
			NotificationManager.AddObserver(FacebookManager.USER_STATE_UPDATED, n => told++);
			FacebookManager.Signout();
			Assert.Equal(1, told);
			Assert.False(FacebookManager.IsFacebookEnabled());
			Assert.False(FB.IsLoggedIn);
		} finally {
			// Resets the engine and clears the variables so later tests don't reach this deleted
			// folder.
			Engine.Reset();
			Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", null);
			Environment.SetEnvironmentVariable("FACEBOOK_GRAPH", null);
			Directory.Delete(folder, true);
		}
	}
}
