/*
 * Holds the game type and difficulty, read from PlayerPrefs when constructed; each setter writes
 * its value straight back. When Json.NET restores a saved board, the constructor reads the stored
 * preferences first, and then the saved fields overwrite them directly, bypassing the setters.
 * Loading a game therefore leaves the stored preferences unchanged.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Rummy500
{
	[JsonObject(MemberSerialization.OptIn)]
	public class RummyConfiguration
	{
		[JsonProperty]
		private GameType type;
		[JsonProperty]
		private Difficulty difficulty;

		public RummyConfiguration() {
			if (PlayerPrefs.HasKey ("difficulty")) {
				this.difficulty = (Difficulty)PlayerPrefs.GetInt ("difficulty");
			} else {
				this.difficulty = Difficulty.Easy;
			}

			if (PlayerPrefs.HasKey ("gameType")) {
				this.type = (GameType)PlayerPrefs.GetInt ("gameType");
			} else {
				this.type = GameType.Single;
			}
		}

		public GameType Type {
			get {
				return this.type;
			}
			set {
				this.type = value;
				PlayerPrefs.SetInt ("gameType", (int)this.type);
				PlayerPrefs.Save ();
			}
		}

		public Difficulty Difficulty {
			get {
				return this.difficulty;
			}
			set {
				this.difficulty = value;
                
				PlayerPrefs.SetInt ("difficulty", (int)this.difficulty);
				PlayerPrefs.Save ();
			}
		}
	}
}
