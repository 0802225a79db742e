/*
 * Fills a score card from a board with per-hand player and opponent scores in fixed rows, plus the
 * totals. On Continue it slides out and raises DialogDone once the dismiss animation reports back.
 * GameOverScene overrides LoadGameProgress and calls this version first.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Rummy500;

public class ScoreCardScene : MonoBehaviour
{
    [Header("Score Labels")]
    public Text headerLabel;
    public Text[] roundLabels;
    public Text[] playerLabels;
    public Text[] opponentLabels;
    public Text[] totalLabels;

    public event Action DialogDone;

    void Start()
    {
    }

    /// <summary>
    /// Resets to the round-over header with empty rows and zero totals, so rows from an earlier
    /// load do not linger.
    /// </summary>
    void Clear()
    {
        headerLabel.text = "Round Over";
        foreach (var label in roundLabels) {
            label.text = string.Empty;
        }
        foreach (var label in playerLabels) {
            label.text = string.Empty;
        }
        foreach (var label in opponentLabels) {
            label.text = string.Empty;
        }
        foreach (var label in totalLabels) {
            label.text = "0";
        }
    }

    public virtual void LoadGameProgress(RummyBoard board)
    {
        Clear();

        var scoreCard = board.ScoreCard;
        int numHands = scoreCard.HandCount;

        // When there are more hands than rows, only the latest hands are shown. For example, with
        // 7 hands and 5 rows, hands 3 to 7 fill rows 0 to 4 and are labelled 3 to 7.
        int startHandIdx = 0;
        if (numHands > roundLabels.Length) {
            // find start hand
            startHandIdx = numHands - roundLabels.Length;
        }

        int labelIdx = 0;
        for (int handIdx = startHandIdx; handIdx < numHands; handIdx++) {

            var handScore = scoreCard.HandScores[handIdx];

            roundLabels[labelIdx].text = (handIdx + 1).ToString();

            // A hand's score is meld points minus points left in hand, e.g. 45 melded and 10 held
            // gives 35; the result can be negative.
            int player = handScore.MeldPoints[(int)Side.Player] - handScore.HandPoints[(int)Side.Player];
            int opponent = handScore.MeldPoints[(int)Side.Opponent] - handScore.HandPoints[(int)Side.Opponent];

            playerLabels[labelIdx].text = player.ToString();
            opponentLabels[labelIdx].text = opponent.ToString();

            labelIdx++;
        }

        // Totals come from board.PlayerScores rather than from a sum of the displayed rows.
        totalLabels[0].text = board.PlayerScores[(int)Side.Player].ToString();
        totalLabels[1].text = board.PlayerScores[(int)Side.Opponent].ToString();
    }

    public void ContinueTapped()
    {
        // Uses the first Animator found on this object or its children.
        Animator animator = GetComponentInChildren<Animator>();
        animator.SetBool("dismiss", true);
    }

    public void DismissAnimationDone()
    {
        if (DialogDone != null) {
            DialogDone();
        }
    }
}
