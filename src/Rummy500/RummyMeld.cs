/*
 * Models one Rummy 500 meld: a card collection typed as a rank set, a suited series or a layoff.
 * Jokers are either mapped to the rank and suit they play as, or pooled as unmapped. AppendCard
 * and RemoveCard revert every joker map, recompute type, rank and suit from the real cards, then
 * place the pooled jokers again, so the maps follow the current cards after each change.
 * CanAddCard, IsValidMeld and the CanRemoveCard checks answer rule questions, some by sorting the
 * cards in place. GetPossibleMappings lists where jokers could go. Scoring counts aces, wild,
 * joker and committed cards at 15, tens and face cards at 10, and others at face value.
 */
using System;
using System.Collections.Generic;
using CardLibrary;
using Newtonsoft.Json;

namespace Rummy500
{
  [JsonObject(MemberSerialization.OptIn)]
  public class RummyMeld : CardCollection
  {
    /// <summary>
    /// Identifies the meld. The typed constructor draws it from the shared currentId counter, while
    /// the copy constructor keeps the source's id.
    /// </summary>
    [JsonProperty]
    int uniqueId;
    /// <summary>
    /// Only Layoff survives RefreshMeldType; the other values are derived from the real cards each
    /// time the cards change.
    /// </summary>
    [JsonProperty]
    MeldType type;
    [JsonProperty]
    PlayerId player;
    /// <summary>
    /// For a rank meld this is the shared rank; for a series it is the rank of the first real card
    /// RefreshMeldType saw. It is 0 while no real card has been seen.
    /// </summary>
    [JsonProperty]
    int rank;
    /// <summary>
    /// Suit of the first real card, used by the series checks and by every series joker mapping. It
    /// stays None until a real card is seen.
    /// </summary>
    [JsonProperty]
    PlayingCardSuit seriesSuit;
    /// <summary>
    /// Jokers currently placed at a rank and suit. ClearWildCardMaps reverts each one and moves it
    /// back to unmappedJokers.
    /// </summary>
    [JsonProperty]
    List<WildCardMapping> wildMaps;
    /// <summary>
    /// Jokers in the meld's cards that have not been placed yet. RefreshWildCardMaps and
    /// ApplyWildTransform take jokers from here as they place them.
    /// </summary>
    [JsonProperty]
    CardCollection unmappedJokers;
    /// <summary>
    /// Public and static, so every meld built with the typed constructor, including those built by
    /// Clone, takes the next value.
    /// </summary>
    public static int currentId = 0;
    
    /// <summary>
    /// Used by Json.NET, which then fills the opted-in fields. No id is drawn from currentId.
    /// </summary>
    [JsonConstructor]
    protected RummyMeld() : base()
    {
    }
    
    public RummyMeld(MeldType meldType) : base()
    {
      type = meldType;
      rank = 0;
      seriesSuit = PlayingCardSuit.None;
      uniqueId = currentId++;
      wildMaps = new List<WildCardMapping>();
      unmappedJokers = new CardCollection();
    }
    
    /// <summary>
    /// Copies type, rank, suit and id, and takes a new list holding the source's own mapping
    /// objects. The unmapped pool starts empty, so jokers the source had not placed are not pooled
    /// in the copy.
    /// </summary>
    public RummyMeld(RummyMeld meld) : base(meld)
    {
      type = meld.type;
      rank = meld.rank;
      seriesSuit = meld.SeriesSuit;
      uniqueId = meld.uniqueId;
      wildMaps = new List<WildCardMapping>(meld.wildMaps);
      unmappedJokers = new CardCollection();
    }

    public int UniqueId
    {
      get 
      {
        return uniqueId;
      }
      set 
      {
        uniqueId = value;
      }
    }

    public MeldType Type
    {
      get 
      {
        return type;
      }
      set 
      {
        type = value;
      }
    }

    public int Rank
    {
      get 
      {
        return rank;
      }
      set 
      {
        rank = value;
      }
    }
    
    public PlayerId Player
    {
      get 
      {
        return player;
      }
      set 
      {
        player = value;
      }
    }
    
    public PlayingCardSuit SeriesSuit
    {
      get 
      {
        return seriesSuit;
      }
      set 
      {
        seriesSuit = value;
      }
    }
    
    public List<WildCardMapping> WildMaps
    {
      get 
      {
        return wildMaps;
      }
      set 
      {
        wildMaps = value;
      }
    }
    
    public CardCollection UnmappedJokers
    {
      get 
      {
        return unmappedJokers;
      }
      set 
      {
        unmappedJokers = value;
      }
    }

    /// <summary>
    /// For a series, this is the rank of the first card in current order, which is the lowest only
    /// after a sort. Other types return rank.
    /// </summary>
    public int LowRank
    {
      get 
      {
        if(type == MeldType.Series && Count > 0)
          return this[0].Rank;
          
        return rank;
      }
    }

    /// <summary>
    /// For a series, this is the last card's rank, which is the highest only when the cards are
    /// sorted. Other types return rank.
    /// </summary>
    public int HighRank
    {
      get 
      {
        if(type == MeldType.Series && Count > 0)
          return GetLastCard().Rank;

        return rank;
      }
    }
    
    /// <summary>
    /// Matches by unique id or by equal rank and suit, so two distinct card objects with the same
    /// rank and suit count as the same card. The final Contains call is reached only when no card
    /// matched.
    /// </summary>
    public override bool ContainsCard(PlayingCard card)
    {
      for(int i = 0; i < Cards.Count; i++)
      {
        PlayingCard checkCard = Cards[i];
        if(checkCard.UniqueId == card.UniqueId ||
          (checkCard.Rank == card.Rank && checkCard.Suit == card.Suit))
           return true; 
      }
      return Cards.Contains(card);
    }
    
    /// <summary>
    /// Two melds are equal when each one holds every card of the other under ContainsCard's
    /// id-or-rank-and-suit match. Order, type, player and id are not compared.
    /// </summary>
    public bool Equals(RummyMeld m)
    {
      //Check if this meld contains the cards in meld m
      foreach(PlayingCard card in this)
      {
        if(!m.ContainsCard(card))
          return false;
      }
      
      //Check if meld m conatins the cards in this meld
      foreach(PlayingCard card in m)
      {
        if(!ContainsCard(card))
          return false;
      }
      
      return true;
    }
    
    public override string ToString()
    {
      return string.Format("[RummyMeld: Type={0}, Rank={1}, Cards={2}]", Type, Rank, base.ToString());
    }
  
    /// <summary>
    /// Comparer for SortMeld. An ace sorts low unless its suit has a king and no 2 in this meld; in
    /// that case it compares as 14 and sorts after the king. Example: with 12, 13 and an ace of one
    /// suit and no 2, the ace compares as 14, giving 12, 13, ace.
    /// </summary>
    int CompareRummyMeld(PlayingCard a, PlayingCard b)
    {
      int result = 0;
      if((a.Rank == 1 ||b.Rank == 1) && a.Suit == b.Suit)
      {
        //Check if Ace and either 2 or King exist
        //if exists sort Ace to lowest or highest respectively
        bool ace2CardExists = false;
        bool king13CardExists = false;
        foreach(PlayingCard card in Cards)
        {
          if(card.Suit == a.Suit && card.Rank == 2)
            ace2CardExists = true;
          else if(card.Suit == a.Suit && card.Rank == 13)
            king13CardExists = true;
        }
        if(ace2CardExists || !king13CardExists)
          result = PlayingCard.CompareCardsRankSuit(a, b);
        else
        {
          int rank_a = a.Rank;
          int rank_b = b.Rank;
          if(rank_a == 1)
            rank_a = 14;
          if(rank_b == 1)
            rank_b = 14;
          
          result = PlayingCard.CompareRank(rank_a, rank_b);
        }
      }
      else
        result = PlayingCard.CompareCardsRankSuit(a, b);
      
      return result;
    }
    
    public void SortMeld()
    {
      Sort(CompareRummyMeld);
    }
    
    /// <summary>
    /// Counts only cards whose Group equals the PlayerId value plus one. Example: for a player
    /// whose value is 0, an ace, a 7 and a queen in group 1 score 15 + 7 + 10 = 32.
    /// </summary>
    public int ComputeMeldValueForPlayer(PlayerId player)
    {
      int playerId = (int)player + 1;
      int value = 0;
      foreach(PlayingCard card in this)
      {
        if(card.Group == playerId)
        {
          if(card.Rank == 1 || card.Type == CardType.Wild || card.Suit == PlayingCardSuit.Jokers || card.Type == CardType.Commited)
             value += 15;
          else if(card.Rank >= 10)
            value += 10;
          else
            value += card.Rank;
        }
      }
      
      return value;
    }

    /// <summary>
    /// Same scoring as ComputeMeldValueForPlayer, applied to every card whatever its Group.
    /// </summary>
    public int ComputeTotalMeldValue()
    {
      int value = 0;
      foreach(PlayingCard card in this)
      {
        if(card.Rank == 1 || card.Type == CardType.Wild || card.Suit == PlayingCardSuit.Jokers || card.Type == CardType.Commited)
          value += 15;
        else if(card.Rank >= 10)
          value += 10;
        else
          value += card.Rank;
      }
      
      return value;
    }
    
    /// <summary>
    /// Refuses a card already matched by ContainsCard and any addition to a meld that IsValidMeld
    /// rejects; after that, the rules depend on the type.
    /// </summary>
    public bool CanAddCard(PlayingCard card)
    {
      bool canAdd = false;
      
      if(!ContainsCard(card) && IsValidMeld())
      {
        // A layoff takes a card of its rank in a suit not yet present, or any joker, or a card
        // that extends the sorted cards by one rank at either end in the first card's suit. The
        // sort reorders this meld's own cards. Example: a layoff sorted as 5, 6, 7 of hearts
        // accepts a 4 or 8 of hearts.
        if(type == MeldType.Layoff)
        {
          if(card.Rank == rank)
          {
            canAdd = true;
            foreach(PlayingCard meldCard in Cards)
            {
              if(card.Suit == meldCard.Suit)
                canAdd = false;
            }
          }
          else if(card.Suit == PlayingCardSuit.Jokers)
          {
            canAdd = true;
          }
          else
          {
            Sort(CardSort.RankSuit);
            PlayingCard leftCard = GetCardAtIndex(0);
            PlayingCard rightCard = GetLastCard();
            
            canAdd = (card.Suit == leftCard.Suit && 
              (card.Rank == leftCard.Rank - 1 || card.Rank == rightCard.Rank + 1)); 
          }  
        }
        else if(type == MeldType.Rank)
        {
          // A joker or a matching card is accepted while the meld holds three or fewer cards, so a
          // rank meld grows to at most four. A real card must also bring a suit not yet present.
          if(card.Suit == PlayingCardSuit.Jokers) 
            canAdd = (Cards.Count <= 3);
          else if(card.Rank == rank)
          {
            canAdd = (Cards.Count <= 3);
            foreach(PlayingCard meldCard in Cards)
            {
              if(card.Suit == meldCard.Suit)
                canAdd = false;
            }
          }
        }
        else if(type == MeldType.Series)
        {
          // A series of 13 is full, and a joker is always accepted below that. Real cards are
          // tried on a copy so that this meld is not changed; the copy keeps no joker maps, so its
          // append leaves this meld's jokers where they are.
          if(Cards.Count < 13)
          {
            if(card.Suit == PlayingCardSuit.Jokers)
              canAdd = true;
            else
            {
              RummyMeld testMeld = new RummyMeld(this);
              testMeld.WildMaps.Clear();
              testMeld.AppendCard(card);
              canAdd = testMeld.IsValidMeld();
            }
          }
        }
      }
      
      return canAdd;
    }
    
    /// <summary>
    /// A card already matched by ContainsCard is ignored.
    /// </summary>
    public override void AppendCard(PlayingCard card)
    {
      if(!ContainsCard(card))
      {
        base.AppendCard(card);
        // The joker enters the pool before the maps are cleared, so the re-mapping below can place
        // it along with the reverted ones. The new card is passed as the trigger recorded on
        // series maps.
        if(card.Suit == PlayingCardSuit.Jokers && !unmappedJokers.ContainsCard(card))
          unmappedJokers.AppendCard(card);
        
        ClearWildCardMaps();
        RefreshMeldType();
        RefreshWildCardMaps(card);
      }
    }
    
    /// <summary>
    /// Layoff melds keep their type. Otherwise the first real card sets rank and suit. Each later
    /// real card with that rank marks the meld Rank, and one with that suit marks it Series; rank
    /// is checked first, and the last such card decides. With fewer than two real cards the type
    /// stays Unknown. Example: 7 and 7 of different suits gives Rank with rank 7; 7 and 9 of hearts
    /// gives Series with rank 7 and suit Hearts.
    /// </summary>
    void RefreshMeldType()
    {
      if(type != MeldType.Layoff)
      {
        rank = 0;
        seriesSuit = PlayingCardSuit.None;
        
        type = MeldType.Unknown;
        foreach(PlayingCard card in Cards)
        {
          if(card.Suit != PlayingCardSuit.Jokers)
          {
            if(rank == 0)
            {
              rank = card.Rank;
              seriesSuit = card.Suit;
            }
            else
            {
              if(card.Rank == rank)
              {
                type = MeldType.Rank;
                continue;
              }
              else if(card.Suit == seriesSuit)
              {
                type = MeldType.Series;
                continue;
              }
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Wild cards are reverted before the list is emptied so that they leave the meld as their
    /// plain selves, and no joker is kept in the maps or the unmapped pool.
    /// </summary>
    public override void RemoveAllCards()
    {
      foreach(PlayingCard card in Cards)
      {
        if(card.Type == CardType.Wild)
          card.RevertWildTransform();
      }
      wildMaps.Clear();
      unmappedJokers.RemoveAllCards();
      
      type = MeldType.Unknown;      
      rank = 0;
      seriesSuit = PlayingCardSuit.None;
      base.RemoveAllCards(); 
    }
    
    /// <summary>
    /// Clearing the maps after the removal returns every placed joker to the pool, including the
    /// removed card if it was a mapped joker. That is why the pool check comes next: it drops that
    /// card from the pool before the remaining jokers are placed around the cards left.
    /// </summary>
    public override void RemoveCard(PlayingCard card)
    {
      base.RemoveCard(card);
      ClearWildCardMaps();
      if(unmappedJokers.ContainsCard(card))
        unmappedJokers.RemoveCard(card);
      
      RefreshMeldType();
      RefreshWildCardMaps(null);
    }
    
    /// <summary>
    /// Each mapped joker is reverted to its plain form and added to the pool, so the pool then
    /// holds the unmapped and the formerly mapped jokers together.
    /// </summary>
    public void ClearWildCardMaps()
    {
      foreach(WildCardMapping map in wildMaps)
      {
        map.Card.RevertWildTransform();
        unmappedJokers.AppendCard(map.Card);
      }
      
      wildMaps.Clear();
    }
    
    /// <summary>
    /// Places pooled jokers using the current real cards. A four-card rank meld gives each joker a
    /// missing suit at the meld's rank. A series fills inner gaps first; then, if none remain, it
    /// extends the run past an ace at either end. card is recorded as the trigger on series maps
    /// and may be null.
    /// </summary>
    void RefreshWildCardMaps(PlayingCard card)
    {
      if(type == MeldType.Rank && Count == 4 && unmappedJokers.Count > 0)
      {
        bool[] suits = new bool[4];
        foreach(PlayingCard meldCard in Cards)
        {
          if(meldCard.Suit != PlayingCardSuit.Jokers)
            suits[(int)meldCard.Suit] = true;
        }
        
        foreach(PlayingCard joker in unmappedJokers)
        {
          if(joker.Suit == PlayingCardSuit.Jokers)
          {
            PlayingCardSuit nextSuit = PlayingCardSuit.None;
            // Takes the highest-numbered missing suit. Example: with suits 0 and 2 present, the
            // first joker gets suit 3 and the next gets suit 1.
            for(int i = 0; i < 4; i++)
            {
              if(!suits[i])
                nextSuit = (PlayingCardSuit)i;
            }

            suits[(int)nextSuit] = true;
            WildCardMapping jokerMap = new WildCardMapping(joker, rank, nextSuit);
            wildMaps.Add(jokerMap);
            joker.ApplyWildTransform(jokerMap);
          }
        }
        
        unmappedJokers.RemoveAllCards();
      }
      else if(type == MeldType.Series && unmappedJokers.Count > 0)
      {
        // leftSide and rightSide bound the non-ace ranks, while ranks marks every real rank
        // present, with an ace at index 1.
        int leftSide = 0;
        int rightSide = 0;
        bool aceExist = false;
        bool[] ranks = new bool[14];
        foreach(PlayingCard meldCard in Cards)
        {
          if(meldCard.Suit != PlayingCardSuit.Jokers)
          {
            if(meldCard.Rank == 1)
              aceExist = true;
            else
            {
              if(leftSide == 0 || meldCard.Rank < leftSide)
                leftSide = meldCard.Rank;
              if(rightSide == 0 || meldCard.Rank > rightSide)
                rightSide = meldCard.Rank;
              }
              
              ranks[meldCard.Rank] = true;
          }
        }
        
        // An ace joins the low end beside a 2, or the high end beside a queen, where 14 brings the
        // king's slot 13 into the gap scan. Example: ace, 10 and 12 give rightSide 14, so one
        // joker fills 11 and another fills 13.
        if(aceExist && leftSide == 2)
          leftSide = 1;
          
        if(aceExist && rightSide == 12)
          rightSide = 14;
        
        // Walks the missing ranks between the ends, dealing from the pool until a joker comes up,
        // and stops once the pool is empty.
        for(int i = leftSide; unmappedJokers.Count > 0 && i < rightSide; i++)
        {
          if(!ranks[i])
          {
            PlayingCard testCard = unmappedJokers.DealCard();
            for(; testCard.Suit != PlayingCardSuit.Jokers && unmappedJokers.Count > 0; testCard = unmappedJokers.DealCard())
            {
            }
            
            if(testCard.Suit == PlayingCardSuit.Jokers)
            {            
              WildCardMapping wildMap = new WildCardMapping(testCard, i, seriesSuit);
              wildMap.TriggerCard = card;
              wildMaps.Add(wildMap);
              testCard.ApplyWildTransform(wildMap);
              ranks[i] = true;
            }
          }
        }
        
        // Any rank still missing between the ends blocks the edge extension below.
        bool gapOpen = false;
        for(int i = leftSide; i < rightSide; i++) 
        {
          if(!ranks[i])
            gapOpen = true;
        }
        
        if(unmappedJokers.Count > 0 && !gapOpen)
        {
          // When the run starts at the ace, spare jokers go above the top, one rank each. Example:
          // ace, 2, 3 with one spare joker maps it to 4.
          if(leftSide == 1)
          {
            while(unmappedJokers.Count > 0)
            {
              PlayingCard testCard = unmappedJokers.DealCard();
              if(testCard.Suit == PlayingCardSuit.Jokers)
              {
                rightSide++;
                
                WildCardMapping wildMap = new WildCardMapping(testCard, rightSide, seriesSuit);
                wildMap.TriggerCard = card;
                wildMaps.Add(wildMap);
                testCard.ApplyWildTransform(wildMap);
              }
            }
          }
          else if(rightSide == 13 && aceExist)
          {
            if(!gapOpen)
            {
              while(unmappedJokers.Count > 0)
              {
                PlayingCard testCard = unmappedJokers.DealCard();
                if(testCard.Suit == PlayingCardSuit.Jokers)
                {
                  leftSide--;
                  
                  WildCardMapping wildMap = new WildCardMapping(testCard, leftSide, seriesSuit);
                  wildMap.TriggerCard = card;
                  wildMaps.Add(wildMap);
                  testCard.ApplyWildTransform(wildMap);
                }
              }
            }
          }
        }
      }
    }
    
    /// <summary>
    /// A rank meld allows removal only while it holds four or more cards. A series is sorted in
    /// place and allows removal when at least three cards lie before the card, or more than three
    /// run from it to the end. Example: in a sorted run of seven every index passes; in a run of
    /// five, index 2 fails both tests.
    /// </summary>
    public bool CanRemoveCard(PlayingCard card)
    {
      bool canRemove;
      if(type == MeldType.Rank)
      {
        canRemove = (Count >= 4);
      }
      else
      {
        Sort(CardSort.RankSuit);
        int indexOfCard = IndexOfCard(card);
        canRemove = (indexOfCard >= 3 || ((Count - indexOfCard) > 3)); 
      }
      
      return canRemove;
    }
    
    /// <summary>
    /// A rank meld never allows removing two cards. For a series the two indexes are put in order.
    /// Removal passes if they are four or more apart, if three cards precede the lower one, or if
    /// more than three run from the higher one to the end.
    /// </summary>
    public bool CanRemoveCard(PlayingCard card, PlayingCard card2)
    {
      bool canRemove;
      if(type == MeldType.Rank)
      {
        canRemove = false;
      }
      else
      {
        Sort(CardSort.RankSuit);
        int indexOfCard = IndexOfCard(card);
        int indexOfCard2 = IndexOfCard(card2);
        if(indexOfCard > indexOfCard2)
        {
          int temp = indexOfCard;
          indexOfCard = indexOfCard2;
          indexOfCard2 = temp;
        }
        canRemove = ((indexOfCard2 - indexOfCard) >= 4 || indexOfCard >= 3 || ((Count - indexOfCard2) > 3)); 
      }
      
      return canRemove;
    }
    
    /// <summary>
    /// In a series, this removes the card and everything on its shorter side, putting them into a
    /// new meld. If this meld drops below three cards it takes the new meld's cards.
    /// A split meld under three cards returns null, and a rank meld always returns null.
    /// </summary>
    public RummyMeld RemoveCardFromMeld(PlayingCard card)
    {
      RummyMeld meld = null;
      if(type == MeldType.Rank)
        RemoveCard(card);
      else
      {
        // The sorted copy is walked instead of this meld, because each RemoveCard below reshapes
        // this meld's cards.
        CardCollection meldCopy = Clone();
        
        meld = new RummyMeld(MeldType.Series);
        meldCopy.Sort(CardSort.RankSuit);
        int indexOfCard = meldCopy.IndexOfCard(card);
        
        // Moves the side from the card to the end when that side is no longer than the part before
        // it; otherwise it moves the card and everything before it. Example: in a run of seven
        // with the card at index 4, 3 is not above 4, so indexes 4 to 6 move.
        if((Count - indexOfCard) <= indexOfCard)
        {
          for(int i = (meldCopy.Count - 1); i >= indexOfCard; i--)
          {
            PlayingCard meldCard = meldCopy.GetCardAtIndex(i);
            RemoveCard(meldCard);
            meld.AppendCard(meldCard);
          }
        }
        else
        {
          for(int i = 0; i <= indexOfCard; i++)
          {
            PlayingCard meldCard = meldCopy.GetCardAtIndex(i);
            RemoveCard(meldCard);
            meld.AppendCard(meldCard);
          }
        }
        
        if(Count < 3)
        {
          Cards = meld.Cards;
        }
        else if(meld.Count < 3)
        {
          meld = null;
        }
      }
      return meld;
    }
    
    /// <summary>
    /// A series card is an edge when no card in the meld, jokers included, has a lower stored rank,
    /// or none has a higher one. An ace counts as rank 1. Other types always give false.
    /// </summary>
    public bool IsEdgeCard(PlayingCard card)
    {
      bool isEdgeCard = false;
      if(type == MeldType.Series)
      {
        bool leftExist = false;
        bool rightExist = false;
        for(int i = 0; i < Cards.Count; i++)
        {
          PlayingCard meldCard = Cards[i];
          if(meldCard.Rank < card.Rank)
            leftExist = true;
          else if(meldCard.Rank > card.Rank)
            rightExist = true;
        }
        
        if(!leftExist || !rightExist)
          isEdgeCard = true;
      }
      return isEdgeCard;
    }
    
    /// <summary>
    /// Fewer than three cards is never valid. A series is sorted in place, then walked in order,
    /// spending jokers to cover each gap between consecutive real ranks; a real card off the series
    /// suit fails it. A rank meld passes when every real card has the meld's rank. A layoff passes
    /// only with exactly three cards and two pooled jokers. Unknown fails.
    /// </summary>
    public bool IsValidMeld()
    {
      bool isValid = true;
      
      if(Cards.Count >= 3)
      {
        if(type == MeldType.Series)
        {
          Sort(CardSort.RankSuit);
          int jokerCount = 0;
          foreach(PlayingCard card in Cards)
          {
            if(card.Suit == PlayingCardSuit.Jokers)
              jokerCount++;
          }
          
          int currentRank = 0;
          int lowRank = 0;
          int highRank = 0;
          bool unlinkedAce = false;
          foreach(PlayingCard card in Cards)
          {
            if(card.Suit != seriesSuit && card.Suit != PlayingCardSuit.Jokers)
            {  
              isValid = false;
            }
            else if(card.Suit == seriesSuit)
            {
              // An ace is marked loose and counts as linked only when a 2 of the series suit
              // follows it in the sorted walk.
              if(card.Rank == 1)
                unlinkedAce = true;
              else
              {
                if(lowRank == 0 || card.Rank < lowRank)              
                  lowRank = card.Rank;
                
                if(highRank == 0 || card.Rank > highRank)
                  highRank = card.Rank;
                
                if(currentRank == 0 || card.Rank == currentRank + 1)
                {              
                  currentRank = card.Rank;
                  if(card.Rank == 2 && unlinkedAce)
                    unlinkedAce = false;
                }
                else
                {
                  // Example: with one joker, 5 then 7 leaves a gap of 1, which the joker covers; 5
                  // then 8 with one joker fails.
                  int gapCount = card.Rank - currentRank - 1;
                  currentRank = card.Rank;
                  if(gapCount > jokerCount)
                  {
                    isValid = false;
                  }
                  else
                  {
                    jokerCount-=gapCount;
                  }
                }
              }
            }
          }
          
          // A loose ace fails only when the jokers left over can reach it from neither end.
          // Example: ace, 5, 6, 7 with no jokers gives lowRank − 2 = 3 and 13 − highRank = 6, both
          // above 0, so the meld fails.
          if(unlinkedAce && (lowRank - 2) > jokerCount && (13 - highRank) > jokerCount)
            isValid = false;
        }
        else if(type == MeldType.Rank)
        {
          foreach(PlayingCard card in Cards)
          {
            if(card.Suit != PlayingCardSuit.Jokers && card.Rank != rank)
              isValid = false;
          }
        }
        else if(type == MeldType.Layoff && Cards.Count == 3 && unmappedJokers.Count == 2)
        {
          isValid = true;
        }
        else
        {
          isValid = false;
        }
      }
      else
      {
        isValid = false;
      }
      
      return isValid;
    }
    
    public bool ContainsWildCards()
    {
      foreach(PlayingCard card in Cards)
      {
        if(card.Suit == PlayingCardSuit.Jokers)
          return true;
      }
      return false;
    }
    
    /// <summary>
    /// Places the first pooled joker only when GetPossibleMappings offers exactly one position,
    /// reading rank and suit from the transformed copy. With no options or several, the joker stays
    /// unplaced.
    /// </summary>
    public void UpdateWildMappings()
    {
      if(unmappedJokers.Count > 0)
      {
        PlayingCard joker = unmappedJokers[0];
        List<PlayingCard> mappings = GetPossibleMappings(joker);
        if(mappings.Count == 1)
        {
          PlayingCard map = mappings[0];
          ApplyWildTransform(joker, map.Rank, map.Suit);
        }
      }
    }
    
    /// <summary>
    /// Lists transformed copies of joker, one for each legal spot; joker itself is not changed. An
    /// invalid meld gets an empty list. A rank meld offers each missing suit at its rank. A series
    /// offers each inner gap, and only when there is none does it offer the ends, with extra
    /// choices when it holds two jokers. Other types use the series end rules.
    /// </summary>
    public List<PlayingCard> GetPossibleMappings(PlayingCard joker)
    {
      List<PlayingCard> mappings = new List<PlayingCard>();
      if(IsValidMeld())
      {
        CardCollection jokers = new CardCollection();
        bool aceExists = false;
        bool[] ranks = new bool[14];
        int lowRank = 0;
        int highRank = 0;
        foreach(PlayingCard card in Cards)
        {
          if(card.Suit == PlayingCardSuit.Jokers)
          {
            jokers.AppendCard(card);
          }
          else if(card.Rank == 1)
          {
            aceExists = true;
            ranks[1] = true;
            if(lowRank == 0 && highRank == 0)
            {
              lowRank = 1;
              highRank = 1;
            }
          }
          else
          {
            ranks[card.Rank] = true;
            if(card.Rank < lowRank || lowRank == 0)
              lowRank = card.Rank;
            if(card.Rank > highRank || highRank == 0)
              highRank = card.Rank;
          }
        }
        
        // An ace beside a 2 becomes the low end and no longer counts as the ace above the king.
        if(lowRank == 2 && aceExists)
        {
          lowRank = 1;
          aceExists = false;
        }
        
        int nextHighRank = highRank + 1;
        
        // With a king on top and no ace left over, the next rank up wraps to 1. Example: 11, 12,
        // 13 give nextHighRank 1.
        if(highRank == 13 && !aceExists)
          nextHighRank = 1;
        
        if(type == MeldType.Rank)
        {
          bool[] suits = new bool[4];
          
          foreach(PlayingCard card in Cards)
          {
            if(card.Suit != PlayingCardSuit.Jokers)
              suits[(int)card.Suit] = true;
          }
          
          for(int i = 0; i < 4; i++)
          {
            if(!suits[i])
            {
              PlayingCard rankMap = joker.Copy();
              rankMap.ApplyWildTransform((PlayingCardSuit)i, rank);
              mappings.Add(rankMap);
            }
          }
        }
        else if(type == MeldType.Series)
        {
          bool mappingFound = false;
          // Each missing rank strictly between the ends is an option. Example: 4, 6, 8 offer 5 and
          // 7.
          for(int i = lowRank; i < highRank; i++)
          {
            if(!ranks[i])
            {
              PlayingCard seriesMap = joker.Copy();
              seriesMap.ApplyWildTransform(seriesSuit, i);
              mappings.Add(seriesMap);
              mappingFound = true;
            }
          }
          
          if(!mappingFound)
          { 
            if(jokers.Count == 1)
            {
              PlayingCard leftMap = joker.Copy();
              PlayingCard rightMap = joker.Copy();
              
              leftMap.ApplyWildTransform(seriesSuit, lowRank - 1);
              rightMap.ApplyWildTransform(seriesSuit, nextHighRank);
              
              // The low end is offered only above the ace and while the meld holds fewer than 13
              // cards.
              if(lowRank > 1 && Cards.Count < 13)
                mappings.Add(leftMap);
              
              if(nextHighRank <= 13)
                mappings.Add(rightMap);
            }
            else if(jokers.Count == 2)
            {
              if(lowRank >= 2 && !aceExists)
              {
                PlayingCard map = joker.Copy();
                map.ApplyWildTransform(seriesSuit, lowRank - 1);
                mappings.Add(map);
              }
              
              if(nextHighRank <= 13)
              {
                PlayingCard map = joker.Copy();
                map.ApplyWildTransform(seriesSuit, nextHighRank);
                mappings.Add(map);
              }
              
              if(nextHighRank == 2 && aceExists)
              {
                PlayingCard map = joker.Copy();
                map.ApplyWildTransform(seriesSuit, 13);
                mappings.Add(map);
              }
              
              // When the real cards span one rank in a three-card meld, the cards could also form
              // a rank set, so each suit other than the series suit is offered at rank.
              if(lowRank == highRank && Cards.Count == 3)
              {
                PlayingCard hearts = joker.Copy();
                PlayingCard diamonds = joker.Copy();
                PlayingCard spades = joker.Copy();
                PlayingCard clubs = joker.Copy();
                
                hearts.ApplyWildTransform(PlayingCardSuit.Hearts, rank);
                diamonds.ApplyWildTransform(PlayingCardSuit.Diamonds, rank);
                spades.ApplyWildTransform(PlayingCardSuit.Spades, rank);
                clubs.ApplyWildTransform(PlayingCardSuit.Clubs, rank);
                
                if(seriesSuit != PlayingCardSuit.Hearts)
                  mappings.Add(hearts);
                if(seriesSuit != PlayingCardSuit.Diamonds)
                  mappings.Add(diamonds);
                if(seriesSuit != PlayingCardSuit.Spades)
                  mappings.Add(spades);
                if(seriesSuit != PlayingCardSuit.Clubs)
                  mappings.Add(clubs);
              }
            }
          }
        }
        else if(jokers.Count == 1)
        {
          // For a type that is neither rank nor series, one joker gets the same two end options as
          // a series.
          PlayingCard leftMap = joker.Copy();
          PlayingCard rightMap = joker.Copy();
          
          leftMap.ApplyWildTransform(seriesSuit, lowRank - 1);
          rightMap.ApplyWildTransform(seriesSuit, nextHighRank);
          
          if(lowRank > 1 && Cards.Count < 13)
            mappings.Add(leftMap);
          
          if(nextHighRank <= 13)
            mappings.Add(rightMap);
        }
        else if(jokers.Count == 2)
        {
          if(lowRank >= 2 && !aceExists)
          {
            PlayingCard map = joker.Copy();
            map.ApplyWildTransform(seriesSuit, lowRank - 1);
            mappings.Add(map);
          }
          
          if(nextHighRank <= 13)
          {
            PlayingCard map = joker.Copy();
            map.ApplyWildTransform(seriesSuit, nextHighRank);
            mappings.Add(map);
          }
          
          if(nextHighRank == 2 && aceExists)
          {
            PlayingCard map = joker.Copy();
            map.ApplyWildTransform(seriesSuit, 13);
            mappings.Add(map);
          }
          
          if(lowRank == highRank && Cards.Count == 3)
          {
            PlayingCard hearts = joker.Copy();
            PlayingCard diamonds = joker.Copy();
            PlayingCard spades = joker.Copy();
            PlayingCard clubs = joker.Copy();
            
            hearts.ApplyWildTransform(PlayingCardSuit.Hearts, rank);
            diamonds.ApplyWildTransform(PlayingCardSuit.Diamonds, rank);
            spades.ApplyWildTransform(PlayingCardSuit.Spades, rank);
            clubs.ApplyWildTransform(PlayingCardSuit.Clubs, rank);
            
            if(seriesSuit != PlayingCardSuit.Hearts)
              mappings.Add(hearts);
            if(seriesSuit != PlayingCardSuit.Diamonds)
              mappings.Add(diamonds);
            if(seriesSuit != PlayingCardSuit.Spades)
              mappings.Add(spades);
            if(seriesSuit != PlayingCardSuit.Clubs)
              mappings.Add(clubs);
          }
        }
      }
      
      return mappings;
    }
    
    /// <summary>
    /// Returns whole placements for one or two jokers, each as a collection of transformed joker
    /// copies. It reasons only from the run's low and high ends and does not consult the meld type.
    /// Aces are kept out of the low and high ranks unless a 2 brings the ace to the low end.
    /// </summary>
    public List<CardCollection> GetPossibleMappings()
    {
      List<CardCollection> combinations = new List<CardCollection>();
      
      if(IsValidMeld())
      {
        CardCollection jokers = new CardCollection();
        bool aceExists = false;
        int lowRank = 0;
        int highRank = 0;
        foreach(PlayingCard card in Cards)
        {
          if(card.Rank == 1 && card.Suit != PlayingCardSuit.Jokers)
            aceExists = true;
          if(card.Suit == PlayingCardSuit.Jokers)
          {
            jokers.AppendCard(card);
          }
          else if(card.Rank != 1)
          {
            if(card.Rank < lowRank || lowRank == 0)
              lowRank = card.Rank;
            if(card.Rank > highRank || highRank == 0)
              highRank = card.Rank;
          }
        }
        
        // The ace is the low end beside a 2, else it stands above the king.
        if(lowRank == 2 && aceExists)
        {
          lowRank = 1;
          aceExists = false;
        }
        
        int nextHighRank = highRank + 1;
        
        if(highRank == 13 && !aceExists)
          nextHighRank = 1;
        
        if(jokers.Count == 1)
        {
          PlayingCard joker = jokers[0];
          CardCollection leftCombo = new CardCollection();
          CardCollection rightCombo = new CardCollection();
          leftCombo.AppendCard(joker.Copy());
          rightCombo.AppendCard(joker.Copy());
          leftCombo[0].ApplyWildTransform(seriesSuit, lowRank - 1);
          rightCombo[0].ApplyWildTransform(seriesSuit, nextHighRank);
          
          if(lowRank > 1 && Cards.Count < 13)
            combinations.Add(leftCombo);
          
          if(nextHighRank <= 13)
            combinations.Add(rightCombo);
        }
        else if(jokers.Count == 2)
        {
          PlayingCard joker1 = jokers[0];
          PlayingCard joker2 = jokers[1];
          
          // Both jokers go below the low end when there is room for two ranks. Example: a low rank
          // of 5 gives 4 and 3.
          if(lowRank > 2)
          {
            CardCollection combo = new CardCollection();
            combo.AppendCard(joker1.Copy());
            combo.AppendCard(joker2.Copy());
            combo[0].ApplyWildTransform(seriesSuit, lowRank - 1);
            combo[1].ApplyWildTransform(seriesSuit, lowRank - 2);
            combinations.Add(combo);
          }
          
          // A queen on top takes the king and then the ace.
          if(nextHighRank == 13)
          {
            CardCollection combo = new CardCollection();
            combo.AppendCard(joker1.Copy());
            combo.AppendCard(joker2.Copy());
            combo[0].ApplyWildTransform(seriesSuit, 13);
            combo[1].ApplyWildTransform(seriesSuit, 1);
            combinations.Add(combo);
          }
          
          // Both jokers go above the top when both fit within 13. Example: a high rank of 9 gives
          // 10 and 11.
          if(nextHighRank <= 12)
          {
            CardCollection combo = new CardCollection();
            combo.AppendCard(joker1.Copy());
            combo.AppendCard(joker2.Copy());
            combo[0].ApplyWildTransform(seriesSuit, nextHighRank);
            combo[1].ApplyWildTransform(seriesSuit, nextHighRank+1);
            combinations.Add(combo);
          }
          
          // One joker at each end, when both ends have room.
          if(lowRank > 1 && nextHighRank <= 13)
          {
            CardCollection combo = new CardCollection();
            combo.AppendCard(joker1.Copy());
            combo.AppendCard(joker2.Copy());
            combo[0].ApplyWildTransform(seriesSuit, lowRank - 1);
            combo[1].ApplyWildTransform(seriesSuit, nextHighRank);
            combinations.Add(combo);
          }
        }
      }
      
      return combinations;
    }
    
    /// <summary>
    /// Iterates a copy of the pool, because each RemoveCard reverts maps and rewrites the pool
    /// while the loop runs. Afterwards the pool is emptied without touching the meld's cards.
    /// </summary>
    public void ClearWildcards()
    {
      CardCollection cards = new CardCollection(unmappedJokers);
      foreach(PlayingCard card in cards)
      {
        if(card.Suit == PlayingCardSuit.Jokers)
          RemoveCard(card);
      }
      
      unmappedJokers.RemoveAllCards();
    }
    
    /// <summary>
    /// Places a chosen joker, takes it out of the pool, then recomputes the type and places the
    /// remaining pooled jokers with this joker as trigger. Unlike AppendCard, it does not revert
    /// existing maps first.
    /// </summary>
    public void ApplyWildTransform(PlayingCard card, int rank, PlayingCardSuit suit)
    {
      WildCardMapping wildMap = new WildCardMapping(card, rank, suit);
      card.ApplyWildTransform(wildMap);
      wildMaps.Add(wildMap);
      unmappedJokers.RemoveCard(card);
      RefreshMeldType();
      RefreshWildCardMaps(card);
    }
    
    /// <summary>
    /// Builds a new meld with a fresh id from currentId, then appends the same card objects one by
    /// one. Each AppendCard recomputes type and rank for non-layoff melds and rebuilds the joker
    /// pool and maps on the new meld's own lists.
    /// </summary>
    public RummyMeld Clone()
    {
      RummyMeld meld = new RummyMeld(type);
      meld.Rank = Rank;
      for(int i = 0; i < Count; i++)
      {
        PlayingCard card = GetCardAtIndex(i);
        meld.AppendCard(card);
      }
      
      return meld;
    }
  }
}
