/*
 * A move that lays down a new meld or lays cards off onto one already on the table, and names its
 * target meld by LayoffId.
 */
using System;
using Newtonsoft.Json;

namespace Rummy500
{
	[JsonObject(MemberSerialization.OptIn)]
	public class MeldMove : Move
	{
		[JsonProperty]
		private RummyMeld meld;
		[JsonProperty]
		private int layoffId;

		[JsonConstructor]
		protected MeldMove() {}

		public MeldMove (PlayerId player, RummyMeld m) : base(MoveType.Meld, player)
		{
			this.meld = m;
			// -1 means no target is named yet; RummyBoard.ApplyMeldMove then tries each table meld
			// and writes back the id of the one it used.
			this.layoffId = -1;
		}

		public RummyMeld Meld {
			get {
				return this.meld;
			}
			set {
				this.meld = value;
			}
		}

		public int LayoffId {
			get {
				return this.layoffId;
			}
			set {
				this.layoffId = value;
			}
		}
			
		/// <summary>
		/// An overload, not an override of Object.Equals: it compares only the melds and ignores
		/// LayoffId and the player.
		/// </summary>
		public bool Equals(MeldMove m) {
			return this.meld.Equals (m.meld);
		}

		public override string ToString ()
		{
			return string.Format ("[MeldMove: LayoffId={0}, Meld={1}]", this.LayoffId.ToString(), this.meld.ToString());
		}
	}
}
