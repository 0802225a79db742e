/*
 * Drives a two-player Rummy 500 table on screen. It mirrors a RummyBoard model into card fan
 * controllers, animates the moves the board reports, and turns the user's taps and drags into
 * Draw, Meld, Discard and layoff moves raised through MoveHandler. LoadGame needs the fans and
 * info panels that Start looks up, so it must be called after Start. ApplyMove then runs one
 * coroutine per move, and each coroutine raises GameViewMoveCompleted when its wait ends;
 * EnableMove reopens input. Pointer events are dispatched on the private mode and on board.Stage.
 * The staged meld lives both in meld (the model) and in meldFan (the view), and adding or removing
 * a staged card updates both.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using CardLibrary;
using Rummy500;

/// <summary>
/// A MonoBehaviour whose public Transforms, Animators and fans are scene references. The pointer
/// handlers further down are wired to an event trigger, and other objects subscribe to the three
/// events.
/// </summary>
public class GameView : MonoBehaviour {

    /// <summary>
    /// Total pointer travel, in the parent RectTransform's local units, below which OnEndDrag
    /// treats the gesture as a click. Travel is summed along the path, so a 20-unit wiggle out and
    /// back counts as 40 and becomes a drag.
    /// </summary>
    private const float kDragThreshold = 30f; // 30 is dead center of recommended 15-30 threshold

    // This indirection is so we can resize and alter the scrollable area without altering the child tree
    public Transform				playSurface;
    
    [Header ("Reference Positions")]
    public Transform				referencePositions;
    
    /// <summary>
    /// Indexed by the dealer's PlayerId. ApplyDealMove launches every dealt card, the remaining
    /// deck cards and the deck image from the dealer's entry.
    /// </summary>
    public Transform[]              dealLocations;

    [Header ("Card Controllers")]
    public Transform[]              playerHandTransforms;

    [Header ("Player Info")]
    public Transform[]              playerInfoTransforms;

    public Transform[]              meldTableTransforms;

    [Header ("Draw Mode")]
    public Transform                drawModeSurface;
    /// <summary>
    /// Deck and discard pile shown on the draw surface. discardLocation below is a second pile fan
    /// on the meld surface, refilled from this one when melding starts.
    /// </summary>
    public Transform				deckLocation;
    public Transform				drawDiscardLocation;
    public Transform                deckImage;

    [Header ("Melding Mode")]
    public Transform                meldModeSurface;
    public Transform				discardLocation;
    public Transform                commitButton;
    public Transform				recallButton;
    /// <summary>
    /// Drop target for discarding while melding. The drag handlers only offer it in the Meld stage,
    /// and never for a card marked Selected.
    /// </summary>
    public Transform                meldDiscardImage;
    /// <summary>
    /// Meld area drop target. A plain overlap stages a card; a 0.6-threshold overlap makes it win
    /// over a table meld the card also touches.
    /// </summary>
    public Transform                baseMeldImage;
    public Transform                meldFanTransform;
    public Text                     scoreLabel;
    public Transform                checkSprite;
    public Sprite[]                 checkImages;
    
    [Header ("User Selections")]
    public Transform                jokerSelectionSurface;
    /// <summary>
    /// These three fans make up the joker picker: the joker being resolved, the other staged cards,
    /// and one option card for each value the joker may take.
    /// </summary>
    public CardFanController        jokerFanController;
    public CardFanController		possibilitiesFanController;
    public CardFanController		remainderFanController;

    [Header ("Highlighters")]
    public Animator					deckHighlight;
    public Animator					discardHighlight;
    public Animator					handHighlight;
    public Animator					meldAreaHighlight;
    public Animator					meldDiscardHighlight;
    public Animator					jokerHighlight;

    /// <summary>
    /// Model of the game. Stage, current player, hands, melds and point totals are all read from
    /// here. The view writes to it only through MoveCardToIndex when the user reorders a hand.
    /// </summary>
    private RummyBoard				board;

    /// <summary>
    /// Indexed by (int)PlayerId, like playerInfo and meldTables.
    /// </summary>
    private CardFanController[]		playerHands;
    private CardFanController		deckFan;
    private CardFanController		drawDiscardFan;
    private CardFanController		discardFan;
    /// <summary>
    /// Cards the user has staged for the next meld or layoff, kept in step with the meld field.
    /// </summary>
    private CardFanController		meldFan;

    private PlayerInfo[]            playerInfo;

    public event MakeMoveEventHandler	MoveHandler;
    public event Action                 GameViewMoveCompleted;
    public event Action                 GameViewShowHandSummary;

    private MeldTableView[]         meldTables;
    /// <summary>
    /// Model counterpart of meldFan. It is set to null once a new meld move is handed to
    /// MoveHandler, and EnableMeldingMode builds a fresh one.
    /// </summary>
    private RummyMeld               meld;
    private LayoffMeldSelection		layoffMeldSelection;
    private SuitMeldSelection       suitMeldSelection;
    private RankMeldSelection		singleRankMeldSelection;

    private RectTransform			rectTransform;
    /// <summary>
    /// Gate for all pointer input. Only EnableMove sets it. It is cleared as soon as the view
    /// raises a Draw or Discard move, so further taps during the animation are ignored.
    /// </summary>
    private bool					touchEnabled;
    /// <summary>
    /// Set when OnBeginDrag accepts a press and cleared by OnEndDrag. While it is set, a second
    /// press is ignored.
    /// </summary>
    private bool					isPointerPressed;
    

    private GameViewMode            mode;
    /// <summary>
    /// Card following the pointer, or null when the press did not land on a card that may be moved.
    /// OnClick only runs while it is null.
    /// </summary>
    private CardController			dragCard;
    /// <summary>
    /// Pointer that owns the current drag. OnDrag and OnEndDrag ignore events from any other
    /// pointer.
    /// </summary>
    private int						pointerId;

    private Vector2					prevLocation;
    /// <summary>
    /// Path length travelled since the press, compared with kDragThreshold at release.
    /// </summary>
    private float					moveDelta;
    
    /// <summary>
    /// Lets PresentHandHighlight play its Present animation only once. ClearPreviousHand and each
    /// discard reset it.
    /// </summary>
    private bool					handPresented;
    /// <summary>
    /// How much taller the hand highlight is than the hand fan, reused as horizontal padding. For
    /// example, a 220-tall highlight over a 180-tall fan gives 40, so a hand 600 wide gets a
    /// highlight 640 wide.
    /// </summary>
    private float					handPadding;
    /// <summary>
    /// UniqueId of the table meld a layoff is waiting on while the joker picker is open, or -1 when
    /// there is none. CommitButtonTapped uses it to skip the search for a target.
    /// </summary>
    private int						layoffId;
    
    private GameSpeed				speed;
    
    /// <summary>
    /// Draw and Meld follow the game stage. Layoff means the user must tap one of several
    /// highlighted table melds. Joker means the user must pick a value for a wild card.
    /// </summary>
    private enum GameViewMode {
        Draw,
        Meld,
        Layoff,
        Joker
    }

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    void Start () {
        // Disable the frame to foil clicks and drags while animating
        rectTransform = transform.parent.GetComponent<RectTransform> ();
        
        // Input stays off until EnableMove is called.
        touchEnabled = false;
        isPointerPressed = false;
        
        handPresented = false;
        
        // The reference positions stay in the scene but are never shown.
        referencePositions.gameObject.SetActive(false);
        
        playerHands = new CardFanController[2];
        playerHands[0] = playerHandTransforms[0].GetComponent<CardFanController>();
        playerHands[1] = playerHandTransforms[1].GetComponent<CardFanController>();
        
        RectTransform rt = playerHands[0].GetComponent<RectTransform>();
        RectTransform hrt = handHighlight.GetComponent<RectTransform>();
        
        // Measured from the scene layout, before ResizeHandHighlight or PresentHandHighlight has
        // changed the highlight's width.
        handPadding = hrt.sizeDelta.y - rt.sizeDelta.y;

        deckFan = deckLocation.GetComponent<CardFanController>();
        drawDiscardFan = drawDiscardLocation.GetComponent<CardFanController>();
        discardFan = discardLocation.GetComponent<CardFanController>();
        meldFan = meldFanTransform.GetComponent<CardFanController>();
        
        // The deck image stays hidden until LoadTableCards or a deal brings in a deck.
        deckImage.gameObject.SetActive(false);

        playerInfo = new PlayerInfo[2];
        playerInfo[0] = playerInfoTransforms[0].GetComponent<PlayerInfo>();
        playerInfo[1] = playerInfoTransforms[1].GetComponent<PlayerInfo>();

        meldTables = new MeldTableView[2];
        meldTables[0] = meldTableTransforms[0].GetComponent<MeldTableView>();
        meldTables[1] = meldTableTransforms[1].GetComponent<MeldTableView>();
        
        mode = GameViewMode.Draw;
        dragCard = null;

        // Start always opens on the draw surface, with the meld and joker surfaces and both
        // buttons hidden.
        commitButton.gameObject.SetActive(false);
        recallButton.gameObject.SetActive(false);
        drawModeSurface.gameObject.SetActive(true);
        meldModeSurface.gameObject.SetActive(false);
        jokerSelectionSurface.gameObject.SetActive(false);
        jokerHighlight.SetBool("Enabled", false);
    
        // Called here because UpdateGameSpeed writes to every fan, so all of them must already be
        // looked up. The observer added next keeps the fans current after that.
        UpdateGameSpeed(null);

        NotificationManager.AddObserver ("Settings.SpeedUpdated", UpdateGameSpeed);
    }
    
    void OnDisable () {
        // Removes this object's observers, so speed changes are no longer delivered to it.
        NotificationManager.RemoveObserver (this);
    }
    
    /// <summary>
    /// Maps the saved speed to a card travel time for every fan: 0.8 for Leisurely, 0.3 for Zippy,
    /// 0.5 for anything else. The notification argument is not read, which lets Start pass null.
    /// </summary>
    public void UpdateGameSpeed (Notification notification) {
        // Cached here for the move coroutines, which choose their own waits from it.
        speed = SettingsAccessLayer.GetSpeed ();
        
        float newSpeed = 0.5f;
        if (speed == GameSpeed.Leisurely) {
            newSpeed = 0.8f;
        } else if (speed == GameSpeed.Zippy) {
            newSpeed = 0.3f;
        }
        
        jokerFanController.cardSpeed = newSpeed;
        possibilitiesFanController.cardSpeed = newSpeed;
        remainderFanController.cardSpeed = newSpeed;
        
        foreach (CardFanController ff in playerHands) {
            ff.cardSpeed = newSpeed;
        }
        
        deckFan.cardSpeed = newSpeed;
        drawDiscardFan.cardSpeed = newSpeed;
        discardFan.cardSpeed = newSpeed;
        meldFan.cardSpeed = newSpeed;
    }
    
    /// <summary>
    /// Loads a RummyGame instance. Any existing game controllers are cleared and recreated.
    /// </summary>
    /// <returns>Void.</returns>
    /// <param name="newGame">New game to be loaded.</param>
    public void LoadGame(RummyBoard newGame) {
        board = newGame;
        // update player info
        playerInfo[0].UpdateScore(board.PlayerScores[0]);
        playerInfo[1].UpdateScore(board.PlayerScores[1]);
        
        playerInfo[0].LoadPlayer(board.Players[0]);
        playerInfo[1].LoadPlayer(board.Players[1]);


        // clear left over cards from previous hand
        ClearPreviousHand();

        UpdateDeadwood();
        UpdateMeldScores();

        // In the Deal stage, only scores are refreshed and no cards are rebuilt.
        if (board.Stage != GameStage.Deal) {
            LoadPlayerHands();
            LoadMeldTables();
            LoadTableCards();
        }
    }

    /// <summary>
    /// Loads the player hands.
    /// </summary>
    /// <returns>void</returns>
    private void LoadPlayerHands() {
        // For each hand, creates one controller per board card and stacks it at the fan's
        // position. The card is revealed for a User player and hidden otherwise.
        for (int ii = 0; ii < playerHands.Length; ii++) {
            Vector3 loadOrigin = playerHands [ii].transform.localPosition;

            PlayerType playerType = board.Players [ii].Type;

            foreach (PlayingCard c in board.PlayerHands[ii]) {
                CardController controller = CardFactory.controllerForCard (c);

                // With worldPositionStays false, the localPosition set next is in this view's
                // space, the same space as the fans' own localPositions.
                controller.transform.SetParent (transform, false);
                controller.transform.localPosition = loadOrigin;

                if (playerType == PlayerType.User) {
                    controller.RevealCard ();
                } else {
                    controller.HideCard ();
                }

                playerHands [ii].Add (controller);
            }

            // Orders the fan by the board's hand without animation, since this restores a saved
            // state and is not a move.
            playerHands [ii].SortFromCollection (board.PlayerHands [ii], false);
        }
    }

    /// <summary>
    /// Loads the meld tables and replicates existing melds.
    /// </summary>
    /// <returns>void</returns>
    private void LoadMeldTables() {
        // Rebuilds every meld already on the table face up and files it under the table of the
        // player who laid it, using (int)m.Player as the table index. Passing false to AddMeld
        // lays each meld out without animation.
        foreach (RummyMeld m in board.Melds) {
            List<CardController> laidMeld = new List<CardController> ();

            foreach (PlayingCard c in m) {
                CardController controller = CardFactory.controllerForCard (c);

                controller.transform.SetParent (transform, false);
                controller.UpdateCardFront ();
                controller.RevealCard ();

                laidMeld.Add (controller);
            }

            int playerIndex = (int) m.Player;
            meldTables [playerIndex].AddMeld (m, laidMeld, false);
        }
    }

    /// <summary>
    /// Loads the deck and the draw discard pile.
    /// </summary>
    /// <returns>void</returns>
    private void LoadTableCards() {
        // Deck controllers keep their default face, while discard pile controllers are revealed.
        // Only the discard fan is laid out here.
        deckImage.gameObject.SetActive (true);
        
        foreach (PlayingCard c in board.Deck) {
            CardController controller = CardFactory.controllerForCard (c);

            controller.transform.SetParent (transform, false);
            controller.transform.localPosition = deckFan.transform.localPosition;

            deckFan.Add (controller);
        }
        
        foreach (PlayingCard c in board.DiscardPile) {
            CardController controller = CardFactory.controllerForCard (c);
            
            controller.transform.SetParent (transform, false);
            controller.transform.localPosition = drawDiscardFan.transform.localPosition;
            controller.RevealCard ();

            drawDiscardFan.Add (controller);
        }

        drawDiscardFan.RearrangeCards (false);
    }
    
    private void UpdateCurrentPlayer () {
    }
        
    /// <summary>
    /// Copies the board's per-player hand points into the two info panels. The move coroutines call
    /// this after any move that changes a hand.
    /// </summary>
    private void UpdateDeadwood () {
        playerInfo[0].SetDeadwood(board.HandPoints[0]);
        playerInfo[1].SetDeadwood(board.HandPoints[1]);
    }
    
    private void UpdateMeldScores () {
        playerInfo[0].SetMeld(board.MeldPoints[0]);
        playerInfo[1].SetMeld(board.MeldPoints[1]);
    }
    
    /// <summary>
    /// Raised at the end of every move coroutine, after its wait, so a listener only advances the
    /// game once the animation has had its time.
    /// </summary>
    public void SignalMoveCompleted() {
        if (GameViewMoveCompleted != null) {
            GameViewMoveCompleted();
        }
    }
    
    /// <summary>
    /// Resets all three flags on every highlighter and on both meld tables. Animators whose objects
    /// are inactive are skipped.
    /// </summary>
    private void ClearAllHighlights() {
        if (deckHighlight.gameObject.activeInHierarchy) {
            deckHighlight.SetBool("Present", false);
            deckHighlight.SetBool("Active", false);
            deckHighlight.SetBool("Enabled", false);
        }
        if (discardHighlight.gameObject.activeInHierarchy) {
            discardHighlight.SetBool("Present", false);
            discardHighlight.SetBool("Active", false);
            discardHighlight.SetBool("Enabled", false);
        }
        if (handHighlight.gameObject.activeInHierarchy) {
            handHighlight.SetBool("Present", false);
            handHighlight.SetBool("Active", false);
            handHighlight.SetBool("Enabled", false);
        }
        if (meldAreaHighlight.gameObject.activeInHierarchy) {
            meldAreaHighlight.SetBool("Present", false);
            meldAreaHighlight.SetBool("Active", false);
            meldAreaHighlight.SetBool("Enabled", false);
        }
        if (meldDiscardHighlight.gameObject.activeInHierarchy) {
            meldDiscardHighlight.SetBool("Present", false);
            meldDiscardHighlight.SetBool("Active", false);
            meldDiscardHighlight.SetBool("Enabled", false);
        }
        if (jokerHighlight.gameObject.activeInHierarchy) {
            jokerHighlight.SetBool("Present", false);
            jokerHighlight.SetBool("Active", false);
            jokerHighlight.SetBool("Enabled", false);
        }
        foreach (MeldTableView v in meldTables) {
            v.ClearAllHighlights();
        }
    }
    
    /// <summary>
    /// Opens input and sets up the cues for the current stage. In Draw, the deck is highlighted if
    /// it has cards, the hand highlight is hidden, the discard pile is highlighted, and discard
    /// cards that no legal draw names are marked Selected. The drag and click handlers refuse
    /// Selected cards. In Meld or MeldDiscard, it switches to melding mode instead.
    /// </summary>
    public void EnableMove() {
        touchEnabled = true;
        isPointerPressed = false;
        
        if (board.Stage == GameStage.Draw) {
            if (deckFan.cards.Count > 0) {
                deckHighlight.SetBool("Present", true);
                deckHighlight.SetBool("Active", true);
            }
            // With present false, the coroutine resizes the hand highlight but leaves it inactive.
            StartCoroutine (ResizeHandHighlight (0f, false));
            PresentDiscardHighlight ();
            
            // A discard card stays pickable only if some legal draw names its UniqueId. For
            // example, with three discards and moves naming only the top card, the two lower cards
            // become Selected.
            List<DrawMove> moves = board.GetPossibleDrawMoves();
            foreach (CardController c in drawDiscardFan.cards) {
                bool enableCard = false;
                foreach (DrawMove m in moves) {
                    if (m.Card.UniqueId.Equals(c.Card.UniqueId)) {
                        enableCard = true;
                        break;
                    }
                }
                if (!enableCard) {
                    c.Selected = true;
                }
           }
        } else if (board.Stage == GameStage.MeldDiscard ||
            board.Stage == GameStage.Meld) {
            EnableMeldingMode();
        }
    }
    
    /// <summary>
    /// Centers the discard highlight over the pile's card area and widens it so the side margins
    /// equal its vertical margin. For example, a highlight 200 tall over cards 160 tall gives a
    /// space of 40. A pile 300 wide at X 100 is then centered at 250, and the highlight becomes 340
    /// wide.
    /// </summary>
    private void PresentDiscardHighlight () {
        RectTransform rt = discardHighlight.GetComponent<RectTransform>();
        Rectangle frame = drawDiscardFan.ComputeCardArea();

        float centerX = (float) frame.X + ((float) frame.Width / 2);
        float space = rt.sizeDelta.y - (float) frame.Height;

        discardHighlight.transform.localPosition = new Vector3(centerX,
            discardHighlight.transform.localPosition.y,
            discardHighlight.transform.localPosition.z);
        rt.sizeDelta = new Vector2((float) frame.Width + space, rt.sizeDelta.y);
        discardHighlight.SetBool ("Present", true);
        discardHighlight.SetBool ("Active", true);
    }
    
    /// <summary>
    /// Hides the hand highlight at once and waits delay seconds. If the current hand still has
    /// cards, it shows the highlight only when present is true and sizes it to the hand's card area
    /// plus handPadding. An empty hand leaves it hidden.
    /// </summary>
    private IEnumerator ResizeHandHighlight (float delay, bool present) {
        handHighlight.gameObject.SetActive (false);
        yield return new WaitForSeconds (delay);
        
        if (playerHands[(int) board.CurrentPlayer].cards.Count > 0) {            
            handHighlight.gameObject.SetActive (present);
            handHighlight.SetBool ("Active", true);

            RectTransform rt = handHighlight.GetComponent<RectTransform>();
            Rectangle frame = playerHands[(int)board.CurrentPlayer].ComputeCardArea();
            rt.sizeDelta = new Vector2((float) frame.Width + handPadding, rt.sizeDelta.y);
        }

    }
    
    /// <summary>
    /// Switches the highlight off, waits, sizes it to the current hand, then sets Active again.
    /// Present plays only on the first call after handPresented was reset; later calls set it
    /// false.
    /// </summary>
    private IEnumerator PresentHandHighlight (float delay) {
        handHighlight.SetBool ("Active", false);
        handHighlight.SetBool ("Enabled", false);
        yield return new WaitForSeconds (delay);
        
        RectTransform rt = handHighlight.GetComponent<RectTransform>();
        Rectangle frame = playerHands[(int)board.CurrentPlayer].ComputeCardArea();
        rt.sizeDelta = new Vector2((float) frame.Width + handPadding, rt.sizeDelta.y);

        if (!handPresented) {
            handHighlight.SetBool ("Present", true);
            handPresented = true;
        } else {
            handHighlight.SetBool ("Present", false);
        }
        handHighlight.SetBool ("Active", true);
    }
    
    /// <summary>
    /// Switches from the draw surface to the meld surface. Deck cards are deactivated, the meld
    /// surface's discard fan is refilled with the pile's cards, and a fresh meld model is rebuilt
    /// from any cards still in meldFan. The card just drawn is marked Selected so it cannot be
    /// dropped on the discard target this turn. In MeldDiscard, board.MeldCard is moved from the
    /// hand into the meld, where the handlers refuse to take it back out.
    /// </summary>
    public void EnableMeldingMode () {
        mode = GameViewMode.Meld;
        // No layoff target is pending when melding starts.
        layoffId = -1;
        
        drawModeSurface.gameObject.SetActive(false);
        meldModeSurface.gameObject.SetActive(true);
        recallButton.gameObject.SetActive(false);
        commitButton.gameObject.SetActive(false);
        deckFan.SetCardsActive(false);

        // Emptied and refilled from drawDiscardFan, so the meld surface shows the same pile the
        // draw surface did.
        discardFan.RemoveAllCards();
        foreach (CardController c in drawDiscardFan.cards) {
            discardFan.Add(c);
        }
        discardFan.RearrangeCards(true);
        
        meld = new RummyMeld(MeldType.Unknown);

        // Cards left in meldFan are appended to the new model. Wild cards have their earlier
        // transform reverted first, so their value is chosen again.
        foreach (CardController c in meldFan.cards) {
            if (c.Card.Type == CardType.Wild) {
                c.Card.RevertWildTransform();
            }
            meld.AppendCard(c.Card);
        }
        
        // Selected is tested by the discard overlap checks in HandleDragForMeld and
        // HandleEndDragForMeld.
        if (board.DrawnCard != null) {
            CardController c = playerHands[(int) board.CurrentPlayer].ControllerForCard(board.DrawnCard);
            if (c != null) {
                c.Selected = true;
            }
        }
        
        // Only the MeldDiscard stage forces this card into the meld. Its controller leaves the
        // hand fan and joins meldFan, and both fans animate.
        if (board.Stage == GameStage.MeldDiscard && board.MeldCard != null) {
            meld.AppendCard(board.MeldCard);
            CardController c = playerHands[(int) board.CurrentPlayer].ControllerForCard(board.MeldCard);
            if (c != null) {
                c.Selected = true;
    
                meldFan.Add(c);
                meldFan.RearrangeCards(true);
                
                playerHands[(int) board.CurrentPlayer].Remove(c);
                playerHands[(int) board.CurrentPlayer].RearrangeCards(true);
            }
        }
        
        StartCoroutine (PresentHandHighlight (0f));
        UpdateCurrentMeld ();
    }
    
    /// <summary>
    /// Recall shows whenever meldFan holds cards. Commit shows only if the staged cards are a valid
    /// meld on their own or a valid layoff onto some table meld. While meld is null, only Recall is
    /// updated.
    /// </summary>
    private void UpdateCurrentMeld () {
        recallButton.gameObject.SetActive(meldFan.cards.Count > 0);
        
        if (meld != null) {
            bool validMeld = meld.IsValidMeld();
            
            if (!validMeld) {
                validMeld = board.IsValidLayoff (meld);
            }
            
            if (validMeld) {
                commitButton.gameObject.SetActive (true);
            } else {
                commitButton.gameObject.SetActive (false);
            }
        }
    }
    
    /// <summary>
    /// Acts only if melding is open. Staged cards go back to the given player's hand, meldFan and
    /// the meld model are emptied, and UpdateCurrentMeld then hides both buttons. ApplyDiscardMove
    /// calls it with the discarding player, and DisplayHandOver calls it with PlayerId.None.
    /// </summary>
    public void CloseMeldingMode (PlayerId player)
    {
        if (mode == GameViewMode.Meld)
        {
            mode = GameViewMode.Draw;
            
            drawModeSurface.gameObject.SetActive (true);
            meldModeSurface.gameObject.SetActive (false);
            recallButton.gameObject.SetActive (false);
            commitButton.gameObject.SetActive (false);
            deckFan.SetCardsActive (true);
            drawDiscardFan.SetCardsActive (true);
            
            discardFan.RemoveAllCards ();
            
            foreach (CardController c in meldFan.cards)
            {
                playerHands [(int)player].Add (c);
            }
            
            meldFan.RemoveAllCards ();
            
            if (meld != null)
            {
                meld.RemoveAllCards ();
            }
            
            UpdateCurrentMeld ();
        }
    }
    
    /// <summary>
    /// Works as a back button whose effect depends on mode. In Meld, it returns the staged cards to
    /// the hand. In Layoff, it drops the highlighted choice of target melds and returns to Meld
    /// with the staged cards kept. In Joker, it closes the picker, forgets any pending layoff
    /// target, clears wild mappings and redraws the staged faces, then returns to Meld.
    /// </summary>
    public void RecallButtonTapped() {
        SoundManager.PlaySound (Sounds.ButtonTap);
        if (mode == GameViewMode.Meld) {
            RecallMeldingCards ();
            StartCoroutine (ResizeHandHighlight (0.5f, true));
        } else if (mode == GameViewMode.Layoff) {
            for (int tableId = 0; tableId < meldTables.Length; ++tableId)
            {
                MeldTableView table = meldTables [tableId];
                table.ClearAllHighlights();
            }
            mode = GameViewMode.Meld;
            UpdateCurrentMeld();
        } else if (mode == GameViewMode.Joker) {
            mode = GameViewMode.Meld;
            layoffId = -1;
            jokerSelectionSurface.gameObject.SetActive (false);
            jokerHighlight.SetBool ("Enabled", false);
            baseMeldImage.gameObject.SetActive (true);
            jokerFanController.RemoveAllCards ();
            remainderFanController.RemoveAllCards ();
            possibilitiesFanController.Clear ();
            
            // The mappings chosen in the picker are cleared, and each staged card's face is
            // redrawn from its card data.
            meld.ClearWildCardMaps ();
            foreach (CardController c in meldFan.cards) {
                c.UpdateCardFace ();
            }
            
            UpdateCurrentMeld ();
            meldFan.RearrangeCards (true);
            playerHands [(int)board.CurrentPlayer].RearrangeCards (true);
            StartCoroutine (ResizeHandHighlight (0.5f, true));
        }
    }
    
    /// <summary>
    /// Turns the staged cards into a move. If they are not a valid meld on their own, they are
    /// treated as a layoff: a pending layoffId goes straight there, a single candidate is targeted
    /// directly, several candidates open Layoff mode, and none does nothing. A valid meld with wild
    /// cards first tries UpdateWildMappings, and opens the joker picker if wilds remain. Only a
    /// move still non-null at the end is raised.
    /// </summary>
    public void CommitButtonTapped () {
        SoundManager.PlaySound (Sounds.ButtonTap);
        if (meld != null) {
            MeldMove move = new MeldMove(board.CurrentPlayer, meld);
            
            if (!meld.IsValidMeld()) {
                // Marked Layoff before the candidate search. CommitLayoffMove or
                // HandleClickForLayoff later raises it with this type.
                meld.Type = MeldType.Layoff;
                
                List<RummyMeld> possible = board.GetPossibleMeldsForLayoff(meld);

                // The layoff branches either hand the move to CommitLayoffMove, which raises it
                // itself, or wait for the user. Either way move is set to null so the block below
                // does not raise it a second time.
                if (layoffId != -1) {
                    move.LayoffId = layoffId;
                    CommitLayoffMove(move);
                    move = null;
                } else if (possible.Count == 0) {
                    move = null;
                } else if (possible.Count == 1) {
                    move.LayoffId = possible[0].UniqueId;
                    CommitLayoffMove (move);
                    move = null;
                } else {
                    HighlightPossibleMelds(move, possible);
                    move = null;
                }
            } else if (meld.ContainsWildCards()) {
                meld.UpdateWildMappings();
                if (meld.ContainsWildCards()) {
                    DisplayJokerSelection(meld);
                    move = null;
                }
            }
            
            if (move != null) {
                // Dropping meld makes UpdateCurrentMeld leave the buttons alone until
                // EnableMeldingMode builds a new model. The move was already built from it above.
                meld = null;
                if (MoveHandler != null) {
                    MoveHandler (this, move);
                }
            }
        }
    }
    
    /// <summary>
    /// Hides Commit, enters Layoff mode and highlights each candidate meld on whichever table holds
    /// it. The next tap goes to HandleClickForLayoff. The move argument is not read.
    /// </summary>
    private void HighlightPossibleMelds (MeldMove move, List<RummyMeld> possible) {
        commitButton.gameObject.SetActive (false);
        mode = GameViewMode.Layoff;
        
        foreach (RummyMeld m in possible) {
            for (int tableId = 0; tableId < meldTables.Length; ++tableId)
            {
                MeldTableView table = meldTables [tableId];
                if (table.ContainsMeld (m.UniqueId))
                {
                    table.HighlightMeld (m.UniqueId, true);

                }
            }

        }
    }
    
    /// <summary>
    /// Opens the joker picker for the given meld: the staged meld, or a layoff target combined with
    /// the staged cards. The first Jokers-suit card is looked up in meldFan, then in the current
    /// hand, and moved to jokerFanController. The other staged cards go to remainderFanController.
    /// One new face-up card is created for each value GetPossibleMappings returns.
    /// HandleClickForJokerSelection handles the user's pick.
    /// </summary>
    private void DisplayJokerSelection(RummyMeld meld) {
        mode = GameViewMode.Joker;
        commitButton.gameObject.SetActive (false);
        jokerSelectionSurface.gameObject.SetActive(true);
        baseMeldImage.gameObject.SetActive (false);
        recallButton.gameObject.SetActive(true);
        jokerHighlight.SetBool ("Enabled", true);
        handHighlight.SetBool ("Enabled", false);
        handHighlight.SetBool ("Active", false);

        jokerFanController.RemoveAllCards ();
        remainderFanController.RemoveAllCards ();
        possibilitiesFanController.Clear ();

        CardController jokerController = null;
        // Only the first joker found is offered. After a pick, CommitButtonTapped runs again and
        // can reopen the picker if wilds remain.
        foreach (PlayingCard card in meld) {
            if (card.Suit == PlayingCardSuit.Jokers) {
                jokerController = meldFan.ControllerForCard(card);
                
                if (jokerController == null) {
                    jokerController = playerHands[(int) board.CurrentPlayer].ControllerForCard(card);
                }
                break;
            }
        }

        List<PlayingCard> options = meld.GetPossibleMappings (jokerController.Card);

        jokerFanController.Add (jokerController);
        jokerFanController.RearrangeCards (true);
        
        foreach (CardController c in meldFan.cards) {
            if (c != jokerController) {
                remainderFanController.Add (c);
            }
        }
        remainderFanController.RearrangeCards (true);
        
        foreach (PlayingCard card in options) {
            // Each option is a new card built from rank and suit alone, so picking it never moves
            // a real card. It is shown face up.
            PlayingCard optionCard = new PlayingCard(card.Rank, card.Suit);
            optionCard.CurrentState = CardState.FaceUp;
            CardController optionCardController = CardFactory.controllerForCard (optionCard);

            optionCardController.transform.SetParent (transform, false);
            optionCardController.transform.localPosition = possibilitiesFanController.transform.localPosition;

            possibilitiesFanController.Add(optionCardController);
        }
        possibilitiesFanController.RearrangeCards(false);
    }
    
    /// <summary>
    /// Sends every staged card back to the current hand and empties meldFan and the meld model. In
    /// MeldDiscard, the card matching board.MeldCard is held back and re-added alone, since that
    /// card must stay in the meld. The hand is then re-sorted into the board's order. Nothing
    /// happens while there is no current player.
    /// </summary>
    public void RecallMeldingCards () {
        if (board.CurrentPlayer != PlayerId.None) {
            int playerIndex = (int) board.CurrentPlayer;
            CardController flippedCard = null;
            
            foreach (CardController c in meldFan.cards) {
                if (board.Stage == GameStage.MeldDiscard) {
                    if (c.Card.UniqueId.Equals(board.MeldCard.UniqueId)) {
                        flippedCard = c;
                    }
                }
                // flippedCard stays null until the MeldCard is reached, so only that one card
                // skips the hand.
                if (c != flippedCard) {
                    playerHands[playerIndex].Add(c);
                }
            }
            meldFan.RemoveAllCards();
            meld.RemoveAllCards();
            if (flippedCard != null) {
                meldFan.Add (flippedCard);
                meld.AppendCard (flippedCard.Card);
            }

            // Animated, unlike the restore in LoadPlayerHands, because the cards fly back during
            // play.
            playerHands [playerIndex].SortFromCollection (board.PlayerHands [playerIndex], true);

            meldFan.RearrangeCards(true);
            UpdateCurrentMeld();
        }
    }
    
    /// <summary>
    /// Starts the animation coroutine for the move's type. Each of these coroutines ends by raising
    /// GameViewMoveCompleted. Other move types start nothing.
    /// </summary>
    public void ApplyMove(Move move) {
        UpdateCurrentPlayer();
         
        if (move.MoveType == MoveType.Deal) {
            StartCoroutine(ApplyDealMove((DealMove) move));
        } else if (move.MoveType == MoveType.Upturn) {
            StartCoroutine(ApplyUpturnMove((UpturnMove) move));
        } else if (move.MoveType == MoveType.Draw) {
            StartCoroutine(ApplyDrawMove((DrawMove) move));
        } else if (move.MoveType == MoveType.Discard) {
            StartCoroutine(ApplyDiscardMove((DiscardMove) move));
        } else if (move.MoveType == MoveType.Meld) {
            StartCoroutine(ApplyMeldMove((MeldMove) move));
        }
    }
    
    /// <summary>
    /// Closes any open melding without returning cards to a specific hand, plays the gin sound and
    /// asks listeners to show the hand summary.
    /// </summary>
    public void DisplayHandOver () {
        UpdateCurrentPlayer ();
        CloseMeldingMode (PlayerId.None);
        SoundManager.PlaySound (Sounds.SndGin);
        
        if (GameViewShowHandSummary != null) {
            GameViewShowHandSummary ();
        }
    }
    
    /// <summary>
    /// Empties every fan and both meld tables and zeroes the meld and deadwood readouts. Player
    /// scores are left as they are. handPresented is reset so the next hand highlight plays Present
    /// again.
    /// </summary>
    private void ClearPreviousHand() {
        playerHands[0].Clear();
        playerHands[1].Clear();
        
        meldTables [0].ClearAllCards ();
        meldTables [1].ClearAllCards ();

        drawDiscardFan.Clear();
        discardFan.Clear();
        deckFan.Clear();

        UpdateCurrentPlayer();
        
        playerInfo[0].SetMeld(0);
        playerInfo[1].SetMeld(0);
        playerInfo[0].SetDeadwood(0);
        playerInfo[1].SetDeadwood(0);
        
        handPresented = false;
    }
    
    /// <summary>
    /// Animates a deal. Cards are dealt from a CardCollection built from move.Deck, HandCount
    /// rounds of two, each flying from the dealer's location to its hand. The hands are then sorted
    /// into the board's order, and the remaining cards plus the deck image slide to the deck
    /// position.
    /// </summary>
    private IEnumerator ApplyDealMove(DealMove move) {
        ClearPreviousHand();
        ClearAllHighlights();
        
        deckImage.gameObject.SetActive (false);
        
        deckHighlight.SetBool ("Active", false);
        discardHighlight.SetBool ("Active", false);
        
        // Scores are refreshed here because ClearPreviousHand leaves them untouched.
        playerInfo [0].UpdateScore (board.PlayerScores [0]);
        playerInfo [1].UpdateScore (board.PlayerScores [1]);
        
        
        CardCollection deck = new CardCollection(move.Deck);

        Vector3 dealLocation = dealLocations[(int) move.Player].localPosition;

        // The non-dealer receives the first card of each round. If move.Player is One, every round
        // deals to Two, then to One.
        PlayerId dealPlayer = PlayerId.One;
        if (move.Player == PlayerId.One) {
            dealPlayer = PlayerId.Two;
        }
        SoundManager.PlaySound (Sounds.DealingCards);
        
        // Tween time per card and gap between launches. For example, at the default speed two
        // 10-card hands launch 20 cards 0.05 s apart, which takes 1 s, followed by a 0.5 s wait
        // for the last card to land.
        float duration = 0.5f;
		float cardDuration = 0.05f;
		
		if (speed == GameSpeed.Leisurely) {
			duration = 0.8f;
			cardDuration = 0.08f;
		} else if (speed == GameSpeed.Zippy) {
			duration = 0.3f;
			cardDuration = 0.03f;
		}
        
        for (int ii = 0; ii < move.HandCount; ii++) {
            for (int jj = 0; jj < 2; jj++) {
                int locationIndex = (jj == 0) ? (int) dealPlayer : (int) move.Player;
                Vector3 playerHandLocation = playerHands[locationIndex].transform.localPosition;
            
                PlayingCard card = deck.DealCard();
                CardController cc = CardFactory.controllerForCard(card);
            
                cc.transform.SetParent (transform, false);
                cc.transform.localPosition = dealLocation;

                playerHands[locationIndex].Add (cc);
                // Only cards bound for hand 0 are flipped as they are dealt.
                if (locationIndex == 0) {
                    cc.Flip();
                }
            
                iTween.MoveTo(cc.gameObject, iTween.Hash(
                    "position", playerHandLocation,
                    "time", duration,
                    "isLocal", true));

                // Yielding between cards staggers their flights, so they leave one at a time
                // rather than together.
                yield return new WaitForSeconds(cardDuration);
            }
        }
        
        yield return new WaitForSeconds(duration);
        
        for (int ii = 0; ii < playerHands.Length; ii++) {
            playerHands[ii].SortFromCollection(board.PlayerHands[ii], true);
        }

        UpdateDeadwood();
        
        deckImage.transform.localPosition = dealLocation;
        deckImage.gameObject.SetActive (true);
        
        iTween.MoveTo(deckImage.gameObject, iTween.Hash(
                    "position", deckFan.transform.localPosition,
                    "time", duration,
                    "isLocal", true));
        
        // Cards left after dealing become the deck. They all fly in the same frame, with no delay
        // between them.
        for (int ii = 0; ii < deck.Count; ii++) {
            PlayingCard card = deck[ii];
            CardController cc = CardFactory.controllerForCard(card);
            
            cc.transform.SetParent (transform, false);
            cc.transform.localPosition = dealLocation;
            
            deckFan.Add(cc);
            
            iTween.MoveTo(cc.gameObject, iTween.Hash(
                "position", deckFan.transform.localPosition,
                "time", duration,
                "isLocal", true));
        }
        
        yield return new WaitForSeconds(duration);
        
        SignalMoveCompleted ();
    }
    
    /// <summary>
    /// Flips the named deck card onto the discard pile, then waits the speed's duration before
    /// signalling: 0.5 s by default, 0.8 s Leisurely, 0.3 s Zippy.
    /// </summary>
    private IEnumerator ApplyUpturnMove(UpturnMove move) {
        CardController card = deckFan.ControllerForCard(move.Card);
        card.Flip();
        deckFan.Remove(card);
        drawDiscardFan.Add(card);
        drawDiscardFan.RearrangeCards(true);
        
        SoundManager.PlaySound (Sounds.CardFlip);
        
        float duration = 0.5f;
        if (speed == GameSpeed.Leisurely) {
            duration = 0.8f;
        } else if (speed == GameSpeed.Zippy) {
            duration = 0.3f;
        }
        
        yield return new WaitForSeconds(duration);
        SignalMoveCompleted ();
    }
    
    /// <summary>
    /// Moves the drawn card from the deck or the discard pile into the player's hand, hidden for a
    /// computer player and revealed otherwise. Cards listed in move.HandCards are also taken off
    /// the discard pile into the hand. The Selected marks that EnableMove put on discard cards are
    /// cleared first.
    /// </summary>
    private IEnumerator ApplyDrawMove (DrawMove move) {
        ClearAllHighlights();
        
        CardController card = null;
        deckHighlight.SetBool ("Active", false);
        discardHighlight.SetBool ("Active", false);

        foreach (CardController c in drawDiscardFan.cards) {
            c.Selected = false;
        }       

        if (move.DrawType == DrawType.Deck) {
            card = deckFan.ControllerForCard(move.Card);
            deckFan.Remove(card);
            // The deck image is hidden once the last deck card has been taken.
            if (deckFan.cards.Count == 0) {
                deckImage.gameObject.SetActive(false);
            }
        } else {
            card = drawDiscardFan.ControllerForCard(move.Card);
            drawDiscardFan.Remove(card);
        }
        
        Player player = board.Players [(int)move.Player];
        
        if (player.Type == PlayerType.Computer) {
            card.HideCard();
        } else {
            card.RevealCard();
        }

        playerHands[(int)move.Player].Add(card);
        
        // These extra cards are only hidden for a computer player. For the user, they keep the
        // face they had on the pile.
        foreach (PlayingCard handCard in move.HandCards) {
            CardController c = drawDiscardFan.ControllerForCard(handCard);
            playerHands[(int)move.Player].Add(c);
            
            if (player.Type == PlayerType.Computer) {
                c.HideCard();
            }
            
            drawDiscardFan.Remove(c);
        }
        
        // Sorting follows the board's hand, which already contains the drawn cards.
        playerHands[(int)move.Player].SortFromCollection(board.PlayerHands[(int)move.Player], true);
        
        SoundManager.PlaySound (Sounds.CardSlide);

        float duration = 0.5f;
        if (speed == GameSpeed.Leisurely) {
            duration = 0.8f;
        } else if (speed == GameSpeed.Zippy) {
            duration = 0.3f;
        }
        
        yield return new WaitForSeconds(duration);
        
        UpdateDeadwood();
        SignalMoveCompleted ();
    }
    
    /// <summary>
    /// Closes melding mode first, so staged cards are back in the hand before the discard is looked
    /// up there. The card then moves face up onto the pile, and Selected is cleared across the
    /// hand. The wait is longer than for other moves: 0.7 s by default.
    /// </summary>
    private IEnumerator ApplyDiscardMove (DiscardMove move) {
        ClearAllHighlights();
        // Lets the next PresentHandHighlight play Present again.
        handPresented = false;

        CloseMeldingMode(move.Player);
        
        CardController card = playerHands[(int)move.Player].ControllerForCard(move.Card);
        card.RevealCard();
        card.BringToFront ();
        drawDiscardFan.Add(card);
        playerHands[(int)move.Player].Remove(card);
        drawDiscardFan.RearrangeCards(true);
        playerHands[(int)move.Player].RearrangeCards(true);
        
        foreach (CardController c in playerHands[(int)move.Player].cards) {
            c.Selected = false;
        }
        
        SoundManager.PlaySound (Sounds.CardSlide);

        float duration = 0.7f;
        if (speed == GameSpeed.Leisurely) {
            duration = 1.0f;
        } else if (speed == GameSpeed.Zippy) {
            duration = 0.5f;
        }
        
        yield return new WaitForSeconds(duration);
        
        UpdateDeadwood();
        
        SignalMoveCompleted ();
    }
    
    /// <summary>
    /// Leaves Layoff or Joker mode, then collects each meld card's controller from the hand, or
    /// else from meldFan, and reveals it. The controllers go to the mover's table, or for a layoff
    /// to the table holding move.LayoffId. After the wait, wild or committed cards have their faces
    /// redrawn, with an extra 0.3 s pause if any changed.
    /// </summary>
    private IEnumerator ApplyMeldMove(MeldMove move) {
        CardFanController hand = playerHands[(int)move.Player];
        List<CardController> meldCards = new List<CardController>();
        
        if (mode == GameViewMode.Layoff) {
            for (int ii = 0; ii < meldTables.Length; ++ii)
            {
                MeldTableView table = meldTables [ii];
                table.ClearAllHighlights();
            }
            mode = GameViewMode.Meld;
        } else if (mode == GameViewMode.Joker) {
            jokerSelectionSurface.gameObject.SetActive (false);
            baseMeldImage.gameObject.SetActive (true);
            jokerFanController.RemoveAllCards ();
            remainderFanController.RemoveAllCards ();
            possibilitiesFanController.Clear ();
            mode = GameViewMode.Meld;
        }
        
        // Each controller is given the move's card instance, so its front reflects the card as it
        // was committed.
        foreach (PlayingCard card in move.Meld) {
            CardController cc = hand.ControllerForCard(card);
            
            if (cc == null) {
                cc = meldFan.ControllerForCard(card);
                
                if (cc != null) {
                    meldFan.Remove(cc);
                }
            } else {
                hand.Remove(cc);
            }
            cc.Card = card;
            cc.Selected = false;
            cc.UpdateCardFront();
            cc.RevealCard();
            meldCards.Add(cc);
        }
        
        // Starts as the mover's own table. For a layoff, the loop switches to whichever table
        // holds the target meld, which can be the opponent's.
        int tableId = (int) move.Player;
        if (move.Meld.Type == MeldType.Layoff) {
            for (int ii = 0; ii < meldTables.Length; ++ii)
            {
                MeldTableView table = meldTables [ii];
                if (table.ContainsMeld (move.LayoffId))
                {
                    tableId = ii;
                }
            }
        }

        meldTables [tableId].AddMeldMove(move, meldCards, true);

        hand.RearrangeCards(true);
        
        SoundManager.PlaySound (Sounds.CardSlide);
        
        float duration = 0.5f;
        if (speed == GameSpeed.Leisurely) {
            duration = 0.8f;
        } else if (speed == GameSpeed.Zippy) {
            duration = 0.3f;
        }
        
        yield return new WaitForSeconds(duration);
        bool updated = false;
        
        foreach (CardController cc in meldCards) {
            if (cc.Card.Type == CardType.Wild || cc.Card.Type == CardType.Commited) {
                cc.UpdateCardFace();
                updated = true;
            }
        }
        
        if (updated) {
            yield return new WaitForSeconds(0.3f);
        }
        
        // Any pending layoff target is used up by this move.
        layoffId = -1;
        UpdateDeadwood();
        UpdateMeldScores();
        SignalMoveCompleted();
    }
    
    /// <summary>
    /// Clears the layoff highlights, then checks whether the target meld combined with the staged
    /// cards would still hold wild cards. If so, it stores the target in layoffId and opens the
    /// joker picker on the combined meld instead of raising the move. Otherwise the move goes to
    /// MoveHandler.
    /// </summary>
    private void CommitLayoffMove (MeldMove move) {
        for (int tableId = 0; tableId < meldTables.Length; ++tableId)
        {
            MeldTableView table = meldTables [tableId];
            table.ClearAllHighlights();
        }
        
        if (move.Meld.ContainsWildCards()) {
            // The combined meld lists the target meld's cards, followed by the staged ones.
            RummyMeld targetMeld = new RummyMeld(board.GetMeldForIdentifier(move.LayoffId));
            foreach (PlayingCard card in move.Meld) {
                targetMeld.AppendCard(card);
            }
            if (targetMeld.ContainsWildCards()) {
                layoffId = move.LayoffId;
                move = null;
                DisplayJokerSelection(targetMeld);
            }
        }
        
        if (move != null) {
            if (MoveHandler != null) {
                MoveHandler (this, move);
            }
        }
    }

    // These are our handlers hooked up to the event trigger in the Unity Editor
    // They check the mode and forward events to the appropriate methods

    public void OnBeginDrag(BaseEventData data) {
        Vector2 location;
        PointerEventData pointerData = (PointerEventData)data;
        // Converts the screen point into the local space of the parent RectTransform found in
        // Start. Every hit test below uses this point.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerData.position, pointerData.pressEventCamera, out location);

        if (touchEnabled) {
            // Only the first press is taken. A second touch while one is held does nothing.
            if (!isPointerPressed) {
                isPointerPressed = true;
                prevLocation = location;
                moveDelta = 0f;
                
                // In Draw mode, a press may pick a deck card, a discard card that is not Selected,
                // or a card in the current hand for reordering. In Meld mode, it may pick a hand
                // card or a staged card other than board.MeldCard.
                if (mode == GameViewMode.Draw) {
                    dragCard = deckFan.ControllerForLocation(location);
                    
                    if (dragCard == null) {
                        dragCard = drawDiscardFan.ControllerForLocation(location);

                        if (dragCard != null && dragCard.selected) {
                            dragCard = null;
                        }
                    }
                    if (dragCard == null) {
                        dragCard = playerHands[(int) board.CurrentPlayer].ControllerForLocation(location);
                    }
                } else if (mode == GameViewMode.Meld) {
                    dragCard = playerHands[(int) board.CurrentPlayer].ControllerForLocation(location);

                    if (dragCard == null) {
                        dragCard = meldFan.ControllerForLocation(location);
                        if (board.MeldCard != null && dragCard != null) {
                            if (board.MeldCard.UniqueId.Equals(dragCard.Card.UniqueId)) {
                                dragCard = null;
                            }
                        }
                    }
                }

                if (dragCard != null) {
                    pointerId = pointerData.pointerId;
                    // A carried card takes the hand's scale, so a deck or pile card already looks
                    // hand-sized while dragged.
                    dragCard.transform.localScale = Vector3.one * playerHands[(int) board.CurrentPlayer].cardScale;
                    dragCard.BringToFront();
                        
                    // Lights the initial drop target at once, before any movement.
                    if (mode == GameViewMode.Draw) {
                        HandleDragForDraw(location);
                    } else if (mode == GameViewMode.Meld) {
                        HandleDragForMeld(location);
                    }
                }
            }
        }
    }
    
    public void OnDrag(BaseEventData data) {
        PointerEventData pointerData = (PointerEventData)data;
                        
        if (pointerData.pointerId == pointerId) {
            Vector2 location;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerData.position, pointerData.pressEventCamera, out location);

            if (isPointerPressed && enabled) {
                // Adds the distance since the previous event, so moveDelta is the path length
                // rather than the straight-line offset.
                moveDelta += Vector2.Distance(location, prevLocation);
                prevLocation = location;
                
                if (dragCard != null) {
                    // The card's center follows the pointer exactly.
                    dragCard.transform.localPosition = location;
                
                    if (mode == GameViewMode.Draw) {
                        HandleDragForDraw(location);
                    } else if (mode == GameViewMode.Meld) {
                        HandleDragForMeld(location);
                    }
                }
            }
        }
    }
    
    public void OnEndDrag(BaseEventData data) {
        PointerEventData pointerData = (PointerEventData)data;
        
        if (pointerData.pointerId == pointerId) {
            Vector2 location;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerData.position, pointerData.pressEventCamera, out location);
         
            if (isPointerPressed && touchEnabled) {
                // Short gestures become clicks. dragCard is cleared first because OnClick only
                // acts while it is null.
                if (moveDelta < kDragThreshold) {
                    dragCard = null;
                    isPointerPressed = false;
                    OnClick (data);
                } else if (dragCard != null) {
                    if (mode == GameViewMode.Draw) {
                        HandleEndDragForDraw(location);
                    } else if (mode == GameViewMode.Meld) {
                        HandleEndDragForMeld(location);
                    }
                }
            }
            // Reset on every release by the owning pointer, whether it was a click, a drop or a
            // press on no card.
            dragCard = null;
            isPointerPressed = false;
        }
    }
    
    // These methods are where real logic happens for determining interactions, moves, and display
    // The backing Rummy model is referenced to validate moves and to position nodes accordingly
    // Because Meld mode is substantially more complicated, it is the larger section of code here
    
    private void HandleDragForDraw(Vector2 location) {
        // Chooses the single drop target to light in Draw mode. The hand wins when the card
        // overlaps it; otherwise the card's own source, deck or discard pile, is lit; failing
        // both, the hand is lit. Active is switched off on all three, so only Enabled shows.
        if (playerHands [(int)board.CurrentPlayer].OverlapsCard (dragCard)) {
            handHighlight.SetBool("Enabled", true);
            deckHighlight.SetBool("Enabled", false);
            discardHighlight.SetBool("Enabled", false);
        } else if (deckFan.Contains(dragCard)) {
            deckHighlight.SetBool("Enabled", true);
            handHighlight.SetBool("Enabled", false);
            discardHighlight.SetBool("Enabled", false);
        } else if (drawDiscardFan.Contains(dragCard)) {
            discardHighlight.SetBool("Enabled", true);
            deckHighlight.SetBool("Enabled", false);
            handHighlight.SetBool("Enabled", false);
        } else {
            handHighlight.SetBool("Enabled", true);
            deckHighlight.SetBool("Enabled", false);
            discardHighlight.SetBool("Enabled", false);
        }
        
        deckHighlight.SetBool("Active", false);
        discardHighlight.SetBool("Active", false);
        handHighlight.SetBool("Active", false);
    }
    
    /// <summary>
    /// A drop on the current hand either reorders a hand card, writing the new position to the
    /// board, or raises a DrawMove for a deck or pile card and turns input off until the next
    /// EnableMove. A drop elsewhere snaps every fan back. If the stage is still Draw afterwards,
    /// the deck and discard highlights return to their idle cue.
    /// </summary>
    private void HandleEndDragForDraw(Vector2 location) {
        if (playerHands[(int) board.CurrentPlayer].OverlapsCard(dragCard)) {
            if (playerHands[(int) board.CurrentPlayer].Contains(dragCard)) {
                // The fan places the card by its drop position and returns its new index, which
                // the board copies so the model order matches the screen.
                int toIndex = playerHands[(int) board.CurrentPlayer].InsertCardAtLocation(dragCard);
                board.MoveCardToIndex(board.CurrentPlayer, dragCard.Card, toIndex);
            } else {
                DrawMove move = null;
                if (deckFan.Contains(dragCard)) {
                    move = new DrawMove(board.CurrentPlayer, DrawType.Deck, dragCard.Card);
                } else {
                    DrawType type = DrawType.Discard;
                    // The last card of the pile is a plain Discard draw; any lower card is
                    // MeldDiscard. For example, with pile A, B, C, dragging C gives Discard and
                    // dragging A gives MeldDiscard.
                    if (dragCard != drawDiscardFan.LastCard()) {
                        type = DrawType.MeldDiscard;
                    }
                    move = new DrawMove(board.CurrentPlayer, type, dragCard.Card);
                }
            
                touchEnabled = false;
                if (MoveHandler != null) {
                    MoveHandler (this, move);
                }
            }
        } else {
            deckFan.RearrangeCards(true);
            drawDiscardFan.RearrangeCards(true);

            playerHands[(int) board.CurrentPlayer].RearrangeCards(true);
        }
       
        if (board.Stage == GameStage.Draw) {
            if (deckFan.cards.Count > 0) {
                deckHighlight.SetBool("Present", false);
                deckHighlight.SetBool("Active", true);
            }
            discardHighlight.SetBool ("Present", false);
            discardHighlight.SetBool ("Active", true);
        }
        deckHighlight.SetBool("Enabled", false);
        discardHighlight.SetBool("Enabled", false);
        handHighlight.SetBool("Enabled", false);
        

    }
    
    /// <summary>
    /// Ranks drop targets while dragging in Meld mode. A 0.6-threshold hand overlap wins. Next come
    /// a table meld the card touches, unless it overlaps the meld area at 0.6; then any meld area
    /// overlap; then the discard target; then a plain hand overlap. A card from the hand that
    /// overlaps none of these lights the hand, and any other card lights the meld area. Only
    /// highlights change here; HandleEndDragForMeld acts on the drop.
    /// </summary>
    private void HandleDragForMeld(Vector2 location) {
        if (playerHands[(int) board.CurrentPlayer].OverlapsCard(dragCard, 0.6f)) {
            handHighlight.SetBool("Enabled", true);
            meldAreaHighlight.SetBool("Enabled", false);
            meldDiscardHighlight.SetBool("Enabled", false);
            
            foreach (MeldTableView v in meldTables) {
                v.HideHighlights();
            }
        } else {
            bool meldTableOverlap = Overlaps (baseMeldImage, dragCard);
            bool meldTableOverlapSignificant = Overlaps (baseMeldImage, dragCard, 0.6f);
            // The discard target is offered only in the Meld stage, and never for the card marked
            // Selected.
            bool discardOverlap = Overlaps(meldDiscardImage, dragCard) && !dragCard.selected && board.Stage == GameStage.Meld;

            MeldTableView tableOverlapping = null;
            RummyMeld layoffMeld = null;
            foreach (MeldTableView v in meldTables) {
                layoffMeld = v.GetMeldAtCardLocation(dragCard);

                if (layoffMeld != null) {
                    tableOverlapping = v;
                    break;
                }
            }
            
            // A strong overlap with the meld area overrides a table meld the card also touches, so
            // staging wins over laying off.
            if (layoffMeld != null && !meldTableOverlapSignificant) {
                handHighlight.SetBool("Enabled", false);
                meldAreaHighlight.SetBool("Enabled", false);
                meldDiscardHighlight.SetBool("Enabled", false);
                
                // Passing false highlights the meld as the hover target, while
                // HighlightPossibleMelds passes true for the layoff candidates.
                tableOverlapping.HighlightMeld(layoffMeld.UniqueId, false);
            }
            else if (meldTableOverlap)
            {
                meldAreaHighlight.SetBool("Enabled", true);
                handHighlight.SetBool("Enabled", false);
                meldDiscardHighlight.SetBool("Enabled", false);

                foreach (MeldTableView v in meldTables) {
                    v.HideHighlights();
                }

            } else if (discardOverlap) {
                meldDiscardHighlight.SetBool("Enabled", true);
                handHighlight.SetBool("Enabled", false);
                meldAreaHighlight.SetBool("Enabled", false);

                foreach (MeldTableView v in meldTables) {
                    v.HideHighlights();
                }
            } else if (playerHands[(int) board.CurrentPlayer].OverlapsCard(dragCard)) {
                handHighlight.SetBool("Enabled", true);
                meldAreaHighlight.SetBool("Enabled", false);
                meldDiscardHighlight.SetBool("Enabled", false);

                foreach (MeldTableView v in meldTables) {
                    v.HideHighlights();
                }
            } else if (playerHands[(int) board.CurrentPlayer].Contains(dragCard)) {
                handHighlight.SetBool("Enabled", true);
                meldAreaHighlight.SetBool("Enabled", false);
                meldDiscardHighlight.SetBool("Enabled", false);

                foreach (MeldTableView v in meldTables) {
                    v.HideHighlights();
                }
            } else {
                meldAreaHighlight.SetBool("Enabled", true);
                handHighlight.SetBool("Enabled", false);
                meldDiscardHighlight.SetBool("Enabled", false);

                foreach (MeldTableView v in meldTables) {
                    v.HideHighlights();
                }
            }
        }
        
        handHighlight.SetBool("Active", false);
    }
    
    /// <summary>
    /// Acts on a drop in Meld mode. The hand wins when touched, unless a table meld is touched
    /// without a 0.6 hand overlap, or the discard target applies. Otherwise a touched table meld
    /// without a strong meld area overlap gets a one-card layoff, the discard target raises a
    /// DiscardMove, the meld area stages the card, and anything else snaps back. Afterwards, in
    /// melding stages, the hand highlight is re-presented after 0.5 s, and the drop highlights
    /// switch off.
    /// </summary>
    private void HandleEndDragForMeld(Vector2 location) {
        bool cardInHand = playerHands [(int)board.CurrentPlayer].OverlapsCard (dragCard);
        bool cardInHandSignificant = playerHands [(int)board.CurrentPlayer].OverlapsCard (dragCard, 0.6f);
        bool meldTableOverlap = Overlaps (baseMeldImage, dragCard);
        bool meldTableOverlapSignificant = Overlaps (baseMeldImage, dragCard,0.6f);
        bool discardOverlap = Overlaps (meldDiscardImage, dragCard) && !dragCard.selected && board.Stage == GameStage.Meld;
        
        RummyMeld layoffMeld = null;
        foreach (MeldTableView v in meldTables) {
            layoffMeld = v.GetMeldAtCardLocation(dragCard);
            
            if (layoffMeld != null) {
                break;
            }
        }
        
        // For example, a card resting over both the hand and a table meld goes to the hand only if
        // its hand overlap reaches the 0.6 threshold.
        if (cardInHand && (layoffMeld == null || cardInHandSignificant) && !discardOverlap) {
            // see if the card is already in the Melding line
            if (meldFan.Contains(dragCard))
            {
                meldFan.Remove (dragCard);
                meld.RemoveCard (dragCard.Card);
                int toIndex = playerHands [(int)board.CurrentPlayer].InsertCardAtLocation (dragCard);

                // if the toIndex is 0 we need to prepend the card to the board's playerHand, else we need to determine one index
                // less than the current index so we can insert the card at the index following the card at currentIndex
                if (toIndex == 0)
                {
                    board.MoveCardToIndex (board.CurrentPlayer, dragCard.Card, toIndex);
                }
                else
                {
                    // The card now just before the dropped card in the fan is the anchor, and its
                    // index in the board's hand decides where the dropped card goes.
                    CardController c = playerHands [(int)board.CurrentPlayer].cards [toIndex - 1];
                    int currentIndex = board.PlayerHands [(int)board.CurrentPlayer].IndexOfCard (c.Card);
                    board.MoveCardToIndex (board.CurrentPlayer, dragCard.Card, currentIndex + (board.PlayerHands [(int)board.CurrentPlayer].IndexOfCard (dragCard.Card) < currentIndex ? 0 : 1));
                }

                meldFan.RearrangeCards (true);
                playerHands [(int)board.CurrentPlayer].RearrangeCards(true);
                UpdateCurrentMeld ();
            }
            else if (playerHands [(int)board.CurrentPlayer].Contains(dragCard))
            {

                int toIndex = playerHands [(int)board.CurrentPlayer].InsertCardAtLocation (dragCard);

                // if the toIndex is 0 we need to prepend the card to the board's playerHand, else we need to determine one index
                // less than the current index so we can insert the card at the index following the card at currentIndex
                if (toIndex == 0)
                {
                    board.MoveCardToIndex (board.CurrentPlayer, dragCard.Card, toIndex);
                }
                else
                {
                    CardController c = playerHands [(int)board.CurrentPlayer].cards [toIndex - 1];
                    int currentIndex = board.PlayerHands [(int)board.CurrentPlayer].IndexOfCard (c.Card);
                    // The plus one applies only when the dragged card sits after the anchor. For
                    // example, in board hand A, B, C, D, dropping D just after B finds B at 1; D's
                    // index 3 is not below 1, so the target is 2. Dropping A just after C finds C
                    // at 2; A's 0 is below 2, so the target stays 2.
                    board.MoveCardToIndex (board.CurrentPlayer, dragCard.Card, currentIndex + (board.PlayerHands [(int)board.CurrentPlayer].IndexOfCard (dragCard.Card) < currentIndex ? 0 : 1));
                }
            }
        } else if (layoffMeld != null && !meldTableOverlapSignificant) {
            // One dragged card is laid off on the meld it was dropped onto. CommitLayoffMove may
            // still divert to the joker picker.
            MeldMove move = new MeldMove(board.CurrentPlayer, new RummyMeld(MeldType.Layoff));
            move.Meld.AppendCard(dragCard.Card);
            move.LayoffId = layoffMeld.UniqueId;
            CommitLayoffMove(move);
        } else if (discardOverlap) {
            // Input stays off until the next EnableMove.
            touchEnabled = false;
            DiscardMove move = new DiscardMove(board.CurrentPlayer, dragCard.Card);
            if (MoveHandler != null) {
                MoveHandler (this, move);
            }
        } else if (meldTableOverlap) {
            // A staged card dropped back on the meld area only re-lays the meld fan.
            if (meldFan.Contains(dragCard)) {
                meldFan.RearrangeCards(true);
            } else {
                meldFan.Add(dragCard);
                meld.AppendCard(dragCard.Card);
                meldFan.RearrangeCards(true);
                playerHands[(int) board.CurrentPlayer].Remove(dragCard);
                playerHands[(int) board.CurrentPlayer].RearrangeCards(true);
            }
            UpdateCurrentMeld();
        } else {
            playerHands[(int) board.CurrentPlayer].RearrangeCards(true);
            meldFan.RearrangeCards(true);
        }
        
        // Restarts after 0.5 s, so the highlight is measured after the wait that follows the hand
        // gaining or losing a card.
        if (board.Stage == GameStage.Meld || board.Stage == GameStage.MeldDiscard) {
            StartCoroutine (PresentHandHighlight (0.5f));
        }
        
        if (meldAreaHighlight.gameObject.activeInHierarchy) {
            meldAreaHighlight.SetBool("Enabled", false);
        }
        if (handHighlight.gameObject.activeInHierarchy) {
            handHighlight.SetBool("Enabled", false);
        }
        if (meldDiscardHighlight.gameObject.activeInHierarchy) {
            meldDiscardHighlight.SetBool("Enabled", false);
        }
        foreach (MeldTableView v in meldTables) {
            v.HideHighlights();
        }
    }
    
    /// <summary>
    /// Treats the transform's local position as the rectangle's center. For example, a rect at
    /// (100, 50) sized 80 by 120 gives X 60, Y -10, width 80, height 120. The cast throws if t is
    /// not a RectTransform.
    /// </summary>
    public Rectangle ComputeFrame(Transform t) {
        RectTransform rt = (RectTransform) t;
        Rectangle frame = new Rectangle(
            rt.localPosition.x - rt.rect.width / 2.0f,
            rt.localPosition.y - rt.rect.height / 2.0f,
            rt.rect.width,
            rt.rect.height);
        return frame;
    }
    
    /// <summary>
    /// Both frames are in local coordinates. The threshold is passed straight to OverlapsRectangle;
    /// this file uses 0.6 for its strong overlap tests.
    /// </summary>
    public bool Overlaps (Transform t, CardController c, float threshold) {
        Rectangle frame = ComputeFrame(t);
        Rectangle cFrame = c.ComputeFrame();
        return frame.OverlapsRectangle (cFrame, threshold);
    }
    
    public bool Overlaps (Transform t, CardController c) {
        Rectangle frame = ComputeFrame(t);
        Rectangle cFrame = c.ComputeFrame();
        return frame.OverlapsRectangle (cFrame);
    }

    /// <summary>
    /// Hit test of a local point against the transform's frame, which is built the same way as in
    /// Overlaps.
    /// </summary>
    public bool ContainsPoint(Transform t, Vector2 point) {
        Rectangle frame = ComputeFrame(t);
        return frame.ContainsPoint(point);
    }

    /// <summary>
    /// Taps act only while input is on and no drag is under way. The picker modes take priority
    /// over the board stage, so a tap in Layoff or Joker mode never stages or draws a card.
    /// </summary>
    public void OnClick(BaseEventData data) {
        if (touchEnabled && dragCard == null) {
            Vector2 location;
            PointerEventData pointerData = (PointerEventData)data;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerData.position, pointerData.pressEventCamera, out location);

            if (mode == GameViewMode.Layoff) {
                HandleClickForLayoff (location);
            } else if (mode == GameViewMode.Joker) {
                HandleClickForJokerSelection (location);
            } else if (board.Stage == GameStage.Draw) {  
                HandleClickForDrawStage(location);
            } else if (board.Stage == GameStage.Meld || board.Stage == GameStage.MeldDiscard) {
                HandleClickForMeldStage(location);
            }
        }
    }

    /// <summary>
    /// A tap on a deck card draws it. A tap on a discard card that is not Selected draws it as
    /// Discard if it is the top card, or MeldDiscard otherwise. Input is turned off once a move is
    /// raised; a tap on nothing does nothing.
    /// </summary>
    private void HandleClickForDrawStage(Vector2 location) {
        DrawMove move = null;
            
        CardController c = deckFan.ControllerForLocation(location);
        if (c != null) {
            move = new DrawMove(board.CurrentPlayer, DrawType.Deck, c.Card);
        } else {
            c = drawDiscardFan.ControllerForLocation(location);
            if (c != null && !c.Selected) {
                DrawType type = DrawType.Discard;
                if (c != drawDiscardFan.LastCard()) {
                    type = DrawType.MeldDiscard;
                }
                move = new DrawMove(board.CurrentPlayer, type, c.Card);
            }
        }
        if (move != null) {
            touchEnabled = false;
            if (MoveHandler != null) {
                MoveHandler (this, move);
            }
        }
    }

    /// <summary>
    /// A tap moves a card between hand and meld. A hand card is staged. A staged card other than
    /// board.MeldCard goes back to the hand, which is re-sorted into the board's order. Both paths
    /// refresh the buttons, play a sound and resize the hand highlight after 0.5 s.
    /// </summary>
    private void HandleClickForMeldStage(Vector2 location) {
        CardController c = playerHands [(int)board.CurrentPlayer].ControllerForLocation (location);
        if (c != null)
        {
            meldFan.Add (c);
            meld.AppendCard (c.Card);
            meldFan.RearrangeCards (true);
            playerHands [(int)board.CurrentPlayer].Remove (c);
            playerHands [(int)board.CurrentPlayer].RearrangeCards (true);
            UpdateCurrentMeld ();
            SoundManager.PlaySound (Sounds.CardSlide);
            StartCoroutine (ResizeHandHighlight (0.5f, true));
        }
        else
        {
            c = meldFan.ControllerForLocation (location);
            if (board.MeldCard != null && c != null)
            {
                if (board.MeldCard.UniqueId.Equals (c.Card.UniqueId))
                {
                    c = null;
                }
            }
            if (c != null)
            {
                playerHands [(int)board.CurrentPlayer].Add (c);
                playerHands [(int)board.CurrentPlayer].SortFromCollection (board.PlayerHands [(int)board.CurrentPlayer], true);
                meldFan.Remove (c);
                meld.RemoveCard (c.Card);
                meldFan.RearrangeCards (true);
                UpdateCurrentMeld ();
                SoundManager.PlaySound (Sounds.CardSlide);
                StartCoroutine (ResizeHandHighlight (0.5f, true));
            }
        }
    }
    
    private void HandleClickForLayoff (Vector2 location) {
        RummyMeld layoffTarget = null;
        
        foreach (MeldTableView v in meldTables) {
            layoffTarget = v.GetMeldAtLocation (location);
            if (layoffTarget != null)
            {
                // The candidates are recomputed on each tap. Only a meld the board accepts for the
                // staged cards triggers a layoff, so taps on other melds are ignored.
                List<RummyMeld> possible = board.GetPossibleMeldsForLayoff(meld);
                foreach (RummyMeld m in possible) {
                    if (m.UniqueId == layoffTarget.UniqueId) {
                        SoundManager.PlaySound (Sounds.ButtonTap);
                        MeldMove move = new MeldMove(board.CurrentPlayer, meld);
                        meld.Type = MeldType.Layoff;
                        move.LayoffId = m.UniqueId;
                        CommitLayoffMove(move);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Applies the tapped option's rank and suit to the joker, then reruns CommitButtonTapped. That
    /// call either raises the move, sends it on to the pending layoff target, or reopens the picker
    /// for a remaining wild card. Taps that miss every option are ignored.
    /// </summary>
    private void HandleClickForJokerSelection(Vector2 location) {
        CardController pick = possibilitiesFanController.ControllerForLocation(location);

        if (pick != null) {
            SoundManager.PlaySound (Sounds.ButtonTap);
            // The picker always holds exactly one joker, placed there by DisplayJokerSelection.
            CardController jokerCard = jokerFanController.cards [0];

            // Ensure the card is in the meld
            if (!meld.ContainsCard(jokerCard.Card)) {
                // A joker taken from the hand was never staged, so it is appended before its value
                // is set.
                meld.AppendCard(jokerCard.Card);
            }

            meld.ApplyWildTransform(jokerCard.Card, pick.Card.Rank, pick.Card.Suit);
            jokerCard.UpdateCardFace();

            CommitButtonTapped();
        }
    }
    
    /// <summary>
    /// Bounces the card a suggested draw would take, from the deck or from the discard pile.
    /// </summary>
    public void DisplayDrawMoveHint(DrawMove move) {
        CardController c = null;
        
        if (move.DrawType == DrawType.Deck) {
            c = deckFan.ControllerForCard(move.Card);
        } else {
            c = drawDiscardFan.ControllerForCard(move.Card);
        }
        
        c.BounceUp();
    }
    
    /// <summary>
    /// For a suggested discard, bounces that hand card. For a suggested meld, stages its cards from
    /// the hand into meldFan and the meld model, as if the user had tapped them, and leaves the
    /// commit to the user.
    /// </summary>
    public void DisplayMeldMoveHint(Move move) {
        if (move.MoveType == MoveType.Discard) {
            DiscardMove dMove = (DiscardMove) move;
            CardController c = playerHands[(int) move.Player].ControllerForCard(dMove.Card);
            c.BounceUp();
        } else {
            MeldMove mMove = (MeldMove) move;
            CardFanController f = playerHands[(int) move.Player];

            foreach (PlayingCard card in mMove.Meld) {
                CardController c = f.ControllerForCard(card);

                // Cards not found in the hand are skipped, such as a card already staged.
                if (c != null) {
                    f.Remove(c);
                    meld.AppendCard(c.Card);
                    meldFan.Add(c);
                }
            }
            f.RearrangeCards(true);
            meldFan.RearrangeCards(true);
            UpdateCurrentMeld();
        }
    }
}
