/*
 * Holds a seat's PlayerId, whether a person or the computer plays it, and its display name. A new
 * player is a user named "Me"; RummyBoard renames seat two to "Computer" and makes it a computer
 * player in single-player games.
 */
using System;
using Newtonsoft.Json;

namespace Rummy500
{
	[JsonObject(MemberSerialization.OptIn)]
	public class Player
	{
		[JsonProperty]
		private PlayerId playerId;
		[JsonProperty]
		private PlayerType type;
		[JsonProperty]
		private string name;

		[JsonConstructor]
		protected Player() {}

		public Player (PlayerId id)
		{
			this.playerId = id;
			this.type = PlayerType.User;
			this.name = "Me";
		}

		#region Properties
		public PlayerId PlayerId {
			get {
				return this.playerId;
			}
			set {
				this.playerId = value;
			}
		}

		public PlayerType Type {
			get {
				return this.type;
			}
			set {
				this.type = value;
			}
		}

		public String Name {
			get {
				return this.name;
			}
			set {
				this.name = value;
			}
		}
		#endregion
	}
}
