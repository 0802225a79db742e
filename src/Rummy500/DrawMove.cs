/*
 * Records a draw: its type, the card drawn and a collection of extra hand cards, serializable to
 * JSON.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using CardLibrary;
using Newtonsoft.Json;

namespace Rummy500
{
    [DebuggerDisplay("Draw: Type = {drawType}, Card = {card}, HandCards = {handCards}")]
    [JsonObject(MemberSerialization.OptIn)]
    public class DrawMove : Move
    {
		[JsonProperty] private DrawType drawType;
		[JsonProperty] private PlayingCard card;
		/// <summary>
		/// Starts empty from the public constructor. ScoreDiscard looks for a candidate discard
		/// here on MeldDiscard draws.
		/// </summary>
		[JsonProperty] private CardCollection handCards;

        [JsonConstructor]
        protected DrawMove() {
        }

		public DrawMove(PlayerId player, DrawType dt, PlayingCard c) : base(MoveType.Draw, player) {
			card = c;
			drawType = dt;
			handCards = new CardCollection();
		}

		public PlayingCard Card {
			get { return card; }
			set { card = value; }
		}

		public DrawType DrawType {
			get { return drawType; }
			set { drawType = value; }
		}

		public CardCollection HandCards {
			get { return handCards; }
			set { handCards = value; }
		}
	}
}
