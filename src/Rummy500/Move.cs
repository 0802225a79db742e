/*
 * Base record of a move: which kind it is and which player made it. Subclasses carry the details,
 * and the ApplyMove methods cast to them by MoveType.
 */
using Newtonsoft.Json;

namespace Rummy500
{
	[JsonObject(MemberSerialization.OptIn)]
	public class Move
	{
		[JsonProperty]
		private MoveType moveType;
		[JsonProperty]
		private PlayerId player;

		/// <summary>
		/// Lets Json.NET create the object before it sets the private [JsonProperty] fields.
		/// </summary>
		[JsonConstructor]
		protected Move() {}

		public Move (MoveType t, PlayerId p)
		{
			this.moveType = t;
			this.player = p;
		}

		public MoveType MoveType {
			get {
				return this.moveType;
			}
			set {
				moveType = value;
			}
		}

		public PlayerId Player {
			get {
				return this.player;
			}
			set {
				this.player = value;
			}
		}
	}
}
