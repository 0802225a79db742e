/*
 * A serializable move that records the card turned up. It is built with MoveType.Upturn, and its
 * player is PlayerId.None.
 */
using CardLibrary;
using Newtonsoft.Json;

namespace Rummy500
{
  [JsonObject(MemberSerialization.OptIn)]
  public class UpturnMove : Move
  {
    [JsonProperty]
    PlayingCard card;
    
    [JsonConstructor]
    protected UpturnMove() : base()
    {
    }
    
    public UpturnMove(PlayingCard c) : base(MoveType.Upturn, PlayerId.None)
    {
      card = c;
    }
    
    public PlayingCard Card
    {
      get
      {
        return card;
      }
      
      set
      {
        card = value;
      }
    }
  }
}
