/*
 * Turns the score card into the end-of-game screen. After the base class fills in the scores, it
 * picks the win or loss sound, header, image and particles. It then counts finished games in
 * PlayerPrefs and, after a short delay, records experience and shows the amount earned. On the
 * third game for a non-Facebook account, it first shows a Facebook connect prompt and records
 * experience only when that prompt is dismissed. A level-up alert appears whenever the player info
 * node raises its level-up event.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Rummy500;

public class GameOverScene : ScoreCardScene
{
    [Header("Game Over Images")]
    public Transform wonImage;
    /// <summary>
    /// Index 0 is shown on a loss, and index 1 on a win.
    /// </summary>
    public Sprite[] gameOverImages;
    public GameObject gameOverParticles;

    public Text xpLabel;
    public PlayerInfoNode playerInfo;
    public Transform facebookButton;

    [Header("Prefabs")]
    public Transform levelUpPrefab;
    public Transform facebookConnectPrefab;

    void Start()
    {
        // Facebook accounts never see the connect button.
        if ((PlayerManager.GetAccountType()) == PlayerManager.AccountType.Facebook) {
            facebookButton.gameObject.SetActive(false);
        }

        playerInfo.PlayerInfoLevelUp += delegate {
            var dialogTransform = Instantiate(levelUpPrefab);
            var dialog = dialogTransform.GetComponent<LevelUpAlert>();
            dialogTransform.SetParent(transform, false);
            dialog.AlertDone += delegate { DestroyObject(dialogTransform.gameObject); };
        };
    }

    public override void LoadGameProgress(RummyBoard board)
    {
        base.LoadGameProgress(board);

        var scoreCard = board.ScoreCard;
        if (scoreCard.Winner == Side.Player) {
            SoundManager.PlaySound(Sounds.Won);
            headerLabel.text = "Game Over - You Won!";
            wonImage.GetComponent<Image>().sprite = gameOverImages[1];
            gameOverParticles.SetActive(true);
        } else {
            SoundManager.PlaySound(Sounds.Lost);
            headerLabel.text = "Game Over - You Lost!";
            wonImage.GetComponent<Image>().sprite = gameOverImages[0];
            gameOverParticles.SetActive(false);
        }

        xpLabel.text = string.Empty;

        // Record number of times played
        int gameOverCount = GetGameOverCount();
        gameOverCount++;
        // The count is incremented before RecordExperience reads it, so the prompt appears on the
        // game that brings the stored count to exactly 3, and on no other game.
        UpdateGameOverCount(gameOverCount);

        // Record Experience: delay to give the transition animation a chance to play
        StartCoroutine(RecordExperience(board));
    }

    public void FacebookConnectTapped()
    {
        SoundManager.PlaySound(Sounds.ButtonTap);
        // The button is hidden only when the error string is null or empty.
        PlayerManager.LoginWithFacebook((error) =>
        {
            if (string.IsNullOrEmpty(error)) {
                facebookButton.gameObject.SetActive(false);
            }
        });
    }

    IEnumerator RecordExperience(RummyBoard board)
    {
        yield return new WaitForSeconds(1.8f);

        int gameOverCount = GetGameOverCount();

        if (gameOverCount == 3 &&
            (PlayerManager.GetAccountType() != PlayerManager.AccountType.Facebook)) {
            var dialogTransform = Instantiate(facebookConnectPrefab);
            var dialog = dialogTransform.GetComponent<FacebookEnableAlert>();
            dialogTransform.SetParent(transform, false);
            dialog.AlertDone += delegate { 
                DestroyObject(dialogTransform.gameObject);
                // Experience is recorded only after the prompt is closed, so the XP label stays
                // empty while it is open.
                int xpEarned = board.RecordExperience();
                xpLabel.text = xpEarned.ToString();
            };
        } else {
            int xpEarned = board.RecordExperience();
            xpLabel.text = xpEarned.ToString();
        }
    }

    public void ShareButtonTapped()
    {
        SoundManager.PlaySound(Sounds.ButtonTap);
    }

    /// <summary>
    /// Returns 0 when the key has never been stored.
    /// </summary>
    int GetGameOverCount()
    {
        int gameOverCount = 0;
        if (PlayerPrefs.HasKey("GameOver.Count")) {
            gameOverCount = PlayerPrefs.GetInt("GameOver.Count");
        }
        return gameOverCount;
    }

    void UpdateGameOverCount(int count)
    {
        PlayerPrefs.SetInt("GameOver.Count", count);
        PlayerPrefs.Save();
    }
}
