/*
 * Each test drives the whole program through a Session, replaying commands with a fixed seed, and
 * reads back the text of the screens each "show" captured, split apart by Session.Shows. A Session
 * keeps its PlayerPrefs file between Play calls, so a second Play is a later run that sees the
 * guest profile, sound and speed settings, statistics and saved game that the first run left.
 * SaveStatistics can seed that file beforehand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The menus' jobs: start, the guest profile, the side menu, the statistics and rules dialogs,
/// the main menu's cards and a new game's difficulty.
/// </summary>
public class MenuTests
{
	/// <summary>
	/// System.Text.Json writes no type names, so this assembly-qualified name goes in by hand as
	/// the statistics' "$type" entry.
	/// </summary>
	const string DictionaryTypeName = "System.Collections.Generic.Dictionary`2[[System.String, System.Private.CoreLib],[System.Object, System.Private.CoreLib]], System.Private.CoreLib";

	/// <summary>
	/// PlayerPrefs holding only StorageManager's app state with these statistics (name, value, …).
	/// </summary>
	static void SaveStatistics(Session s, params string[] pairs)
	{
		// Every value is a string, and the "$type" entry sits alongside the statistics.
		var stats = new Dictionary<string, string> { ["$type"] = DictionaryTypeName };
		for (int i = 0; i < pairs.Length; i += 2) {
			// The pair ("Experience", "350") becomes the key "StatisticType.Experience" with the
			// value "350".
			stats["StatisticType." + pairs[i]] = pairs[i + 1];
		}
		// The app state is encoded to a string first and then stored as the string value of
		// localAppState, so it is JSON within JSON.
		string state = JsonSerializer.Serialize(new Dictionary<string, object> { ["statistics"] = stats });
		// The whole file is overwritten, so the run starts with no profile, no settings and no
		// saved game.
		File.WriteAllText(s.PrefsPath, JsonSerializer.Serialize(new Dictionary<string, string> { ["localAppState"] = state }));
	}

	[Fact]
	public void FirstRunWelcomesAndALaterRunGoesStraightToTheMainMenu()
	{
		using (var s = new Session()) {
			string[] first = Session.Shows(s.Play(3, "show", "tap Guest", "show"));
			Assert.StartsWith("WelcomeScene\n[Connect]\n[Guest]\n", first[0]);
			Assert.Contains("Analytics started", s.Log);
			Assert.Contains("*********", s.Log);
			Assert.Contains("IsKindle: False", s.Log);
			// The digits are captured so that the later run can be checked for the same guest.
			string name = Regex.Match(first[1], "PlayerName: \"Guest\\d+\"").Value;
			// The first run's Guest tap left a profile in the prefs, so this run skips the welcome
			// scene.
			string later = s.Play(3, "show");
			Assert.StartsWith("Scene: MainMenu\n", later);
			Assert.Contains(name, later);
		}
	}

	[Fact]
	public void GuestShowsANameAndTheLevelAndProgressOfTheLevelTable()
	{
		using (var s = new Session()) {
			// 350 xp lies halfway from level 2 (200 xp) to level 3 (500 xp).
			SaveStatistics(s, "Experience", "350");
			string menu = s.Play(3, "tap Guest", "show");
			Assert.Matches("PlayerName: \"Guest1\\d{4}\"\nLevel: \"Level 2\"\nLevelBar: Bar 50%\n", menu);
		}
	}

	[Fact]
	public void SideMenuKeepsSoundAndSpeedAndOpensTheDialogs()
	{
		using (var s = new Session()) {
			// Speed cycles one step per tap: Fast, then Zippy, then Normal.
			string[] welcome = Session.Shows(s.Play(3, "tap Menu", "show", "tap Sound", "tap Speed", "show", "tap Speed", "show", "tap Close", "show"));
			Assert.Contains("SoundImage: SoundOn\nSpeedImage: Fast\n", welcome[0]);
			Assert.Contains("SoundImage: SoundOff\nSpeedImage: Zippy\n", welcome[1]);
			Assert.Contains("SpeedImage: Normal\n", welcome[2]);
			Assert.DoesNotContain("[Close]", welcome[3]);
			// The taps on Menu and Sound play; once off, nothing does.
			Assert.Equal(2, Regex.Matches(s.Log, "Sound: ButtonTap").Count);

			// This run starts with SoundOff and Normal, kept from the welcome run, and the Speed
			// tap wraps Normal back to Fast.
			string[] main = Session.Shows(s.Play(3, "tap Guest", "tap Menu", "show", "tap Sound", "tap Speed", "show",
				"tap Statistics", "show", "tap Done", "show", "tap Menu", "tap Rules", "show"));
			Assert.Contains("SoundImage: SoundOff\nSpeedImage: Normal\n", main[0]);
			Assert.Contains("SoundImage: SoundOn\nSpeedImage: Fast\n", main[1]);
			Assert.Contains("HardGames: \"0\"", main[2]);
			Assert.DoesNotContain("[Done]", main[3]);
			Assert.DoesNotContain("[Close]", main[3]);
			Assert.Contains("Page: \"Overview\"", main[4]);
			Assert.Contains("Sound: ButtonTap", s.Log);
		}
	}

	[Fact]
	public void StatisticsDialogShowsEachDifficultysStatisticsAndCloses()
	{
		using (var s = new Session()) {
			// Easy has no Victory or HandsCount entries, so those read as zero.
			SaveStatistics(s, "GameCount.Easy", "1", "Loss.Easy", "1", "GameCount.Hard", "7", "Victory.Hard", "5", "Loss.Hard", "2",
				"HandsCount.Hard", "20", "HandsWon.Hard", "12", "BestHand.Hard", "85", "HighScore.Hard", "515");
			string[] shows = Session.Shows(s.Play(3, "tap Guest", "tap PlayerInfo", "show", "tap Done", "show",
				"tap Menu", "tap Statistics", "show", "key escape", "show"));
			Assert.Contains("EasyGames: \"1\"\nEasyGamesWon: \"0\"\nEasyGamesLost: \"1\"\nEasyHands: \"0\"\n", shows[0]);
			Assert.Contains("MediumGames: \"0\"\n", shows[0]);
			// Hands lost is derived as 20 - 12 = 8. The charts round 5/7 to 71% and 2/7 to 29%,
			// and 12/20 to 60%.
			Assert.Contains("HardGames: \"7\"\nHardGamesWon: \"5\"\nHardGamesLost: \"2\"\nHardHands: \"20\"\nHardHandsWon: \"12\"\nHardHandsLost: \"8\"\n"
				+ "HardHighScore: \"515\"\nHardBestHand: \"85\"\nHardGamesChart: 71% 29%\nHardHandsChart: 60% 40%\n", shows[0]);
			Assert.DoesNotContain("HardGames:", shows[1]);
			Assert.Contains("HardGames: \"7\"", shows[2]);
			// Escape closes both the dialog and the side menu under it.
			Assert.DoesNotContain("HardGames:", shows[3]);
			Assert.DoesNotContain("[Close]", shows[3]);
		}
	}

	[Fact]
	public void RulesDialogTabsSwitchPagesAndDoneOrEscapeClose()
	{
		using (var s = new Session()) {
			string[] shows = Session.Shows(s.Play(3, "tap Menu", "tap Rules", "show", "tap Scoring", "show", "tap GamePlay", "show", "tap Credits", "show",
				"tap Done", "show", "tap Menu", "tap Rules", "key escape", "show"));
			string[] tabs = { "Overview", "Scoring", "GamePlay", "Credits" };
			for (int i = 0; i < tabs.Length; i++) {
				Assert.Contains("Page: \"" + tabs[i] + "\"", shows[i]);
				// Exactly one tab is selected, and it is the one whose page is showing.
				Assert.Equal(new[] { tabs[i] }, Regex.Matches(shows[i], "(\\w+)Tab: Selected").Select(m => m.Groups[1].Value));
			}
			Assert.DoesNotContain("Page:", shows[4]);
			Assert.DoesNotContain("Page:", shows[5]);
			Assert.DoesNotContain("[Close]", shows[5]);
		}
	}

	[Fact]
	public void MainMenuCardsShowTheSavedGameAndEachDifficultysRecord()
	{
		using (var s = new Session()) {
			// Tapping Medium starts a game, which is saved, so the next run's main menu offers it
			// to resume.
			string none = s.Play(3, "tap Guest", "show", "tap Medium");
			Assert.DoesNotContain("Resume", none);
			Assert.Contains("MediumImage: NeverPlayed\n", none);
			// Forfeiting the resumed game records a Medium loss and drops the saved game.
			string[] shows = Session.Shows(s.Play(3, "show", "tap Resume", "tap Menu", "tap Forfeit", "tap ConfirmForfeit", "tap Continue", "show"));
			Assert.Contains("ResumeImage: Medium\nResumeLabel: MediumGame\nResumePlayerScore: \"0\"\nResumeOpponentScore: \"0\"\n[Resume]\n", shows[0]);
			Assert.StartsWith("MainMenu\n", shows[1]);
			Assert.DoesNotContain("Resume", shows[1]);
			Assert.Contains("MediumImage: Played\nMediumChart: 0% 100%\nMediumWins: \"0\"\nMediumLosses: \"1\"\n", shows[1]);
			Assert.Contains("EasyImage: NeverPlayed\n", shows[1]);
		}
	}

	[Fact]
	public void DifficultyTapStartsAGameOfThatDifficulty()
	{
		using (var s = new Session()) {
			Assert.StartsWith("Scene: GameScene\n", s.Play(3, "tap Guest", "tap Hard", "show"));
			Assert.Contains("Nav_MainMenuNewGame difficulty=Hard", s.Log);
			// The difficulty is written to the prefs as a number: Hard is 2 and Easy is 0.
			Assert.Contains("\"difficulty\": 2", File.ReadAllText(s.PrefsPath));
			// This run has a profile, so Easy can be tapped on the main menu straight away,
			// replacing the saved Hard game.
			s.Play(3, "tap Easy");
			Assert.Contains("Nav_MainMenuNewGame difficulty=Easy", s.Log);
			Assert.Contains("\"difficulty\": 0", File.ReadAllText(s.PrefsPath));
		}
	}
}
