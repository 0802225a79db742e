using CardLibrary;
using Newtonsoft.Json;

namespace Rummy500
{
    [JsonObject(MemberSerialization.OptIn)]
	public class HandScoreMove : Move
    {
		[JsonProperty] private PlayingCard card;

        [JsonConstructor]
        protected HandScoreMove() {
        }

		/// <summary>
		/// Records its card as a hand score move that belongs to no player.
		/// </summary>
		public HandScoreMove(PlayingCard c) : base(MoveType.HandScore, PlayerId.None) {
			card = c;
		}

		public PlayingCard Card
		{ 
			get { return card; } 
			set { card = value; } 
		}
	}
}
