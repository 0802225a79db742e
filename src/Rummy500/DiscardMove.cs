/*
 * Records which card a player discards, as a move that can be stored as JSON and read back.
 */
using System.Diagnostics;
using UnityEngine;
using CardLibrary;
using Newtonsoft.Json;

namespace Rummy500
{
    [JsonObject(MemberSerialization.OptIn)]
    [DebuggerDisplay("Discard: Card = {card}")]
    public class DiscardMove : Move
    {
		[JsonProperty] private PlayingCard card;

        [JsonConstructor]
        protected DiscardMove() {
        }

		public DiscardMove(PlayerId player, PlayingCard c) : base(MoveType.Discard, player) {
			card = c;
		}

		public PlayingCard Card {
			get { return card; }
			set { card = value; }
		}

		/// <summary>
		/// Formats the card through Card.ToString, so it expects the card to be set.
		/// </summary>
		public override string ToString ()
		{
			return string.Format ("[DiscardMove: Card={0}]", Card.ToString ());
		}

	}
}
