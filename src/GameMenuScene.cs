/*
 * Drives the in-game side menu. It shows the current sound and speed settings as sprites, toggles
 * them, opens the statistics and rules dialogs as children, and raises events for forfeit, return
 * to main and dialog completion. Dismissal is animation-driven: GameMenuDone sets the dismiss
 * flag, and the animation's DismissAnimationDone raises DialogDone.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Rummy500;

public class GameMenuScene : MonoBehaviour
{
    [Header("Prefabs")]
    public Transform statisticsPrefab;
    public Transform instructionsPrefab;

    [Header("Settings")]
    public Transform soundImage;
    /// <summary>
    /// Index 0 shows sound off, and index 1 shows sound on.
    /// </summary>
    public Sprite[] soundSprites;
    public Transform speedImage;
    /// <summary>
    /// Indexed by the GameSpeed value cast to int, so it needs one sprite per speed, in enum order.
    /// </summary>
    public Sprite[] speedSprites;

    public event Action DialogDone;
    public event Action ReturnToMain;
    public event Action ForfeitSelected;

    void Start()
    {
        RefreshSpeedImage();
        RefreshSoundsImage();
    }

    public void DismissAnimationDone()
    {
        if (DialogDone != null) {
            DialogDone();
        }
    }

    void RefreshSpeedImage()
    {
        var speedImageComponent = speedImage.GetComponent<Image>();
        speedImageComponent.sprite = speedSprites[(int)SettingsAccessLayer.GetSpeed()];
    }

    void RefreshSoundsImage()
    {
        var soundActive = SettingsAccessLayer.GetPlaySounds();
        var soundImageComponent = soundImage.GetComponent<Image>();
        if (soundActive) {
            soundImageComponent.sprite = soundSprites[1];
        } else {
            soundImageComponent.sprite = soundSprites[0];
        }
    }

    /// <summary>
    /// Forfeit listeners run before the slide-out animation starts.
    /// </summary>
    public void ForfeitTapped()
    {
        if (ForfeitSelected != null) {
            ForfeitSelected();
        }
        GameMenuDone();
    }

    public void GameMenuDone()
    {
        // Slide out and destroy
        Animator animator = GetComponent<Animator>();
        animator.SetBool("dismiss", true);
    }

    /// <summary>
    /// Unlike ForfeitTapped, this does not start the dismiss animation.
    /// </summary>
    public void ReturnToMainTapped()
    {
        AnalyticsManager.Log_Game_MainMenu();
        if (ReturnToMain != null) {
            ReturnToMain();
        }
    }

    public void StatisticsTapped()
    {
        SoundManager.PlaySound(Sounds.ButtonTap);

        AnalyticsManager.Log_Nav_SideMenuStatistics();

        var dialogTransform = Instantiate(statisticsPrefab);
        var dialog = dialogTransform.GetComponent<StatisticsDialog>();
        dialogTransform.SetParent(transform, false);
        // When the child dialog finishes, it is destroyed and the event is forwarded as this
        // menu's DialogDone.
        dialog.DialogDone += delegate { DestroyObject(dialogTransform.gameObject); if (DialogDone != null) {  DialogDone(); } };
    }

    public void InstructionsTapped()
    {
        SoundManager.PlaySound(Sounds.ButtonTap);

        AnalyticsManager.Log_Nav_SideMenuRules();
        
        var dialogTransform = Instantiate(instructionsPrefab);
        var dialog = dialogTransform.GetComponent<InstructionsDialog>();
        dialogTransform.SetParent(transform, false);
        dialog.DialogDone += delegate { DestroyObject(dialogTransform.gameObject); if (DialogDone != null) {  DialogDone(); } };
    }

    public void ToggleSounds()
    {
        SoundManager.PlaySound(Sounds.ButtonTap);

        SettingsAccessLayer.UpdateSounds(!SettingsAccessLayer.GetPlaySounds());

        RefreshSoundsImage();
    }

    /// <summary>
    /// Cycles Normal, Fast, Zippy, then back to Normal; any other value is saved unchanged.
    /// </summary>
    public void ToggleGameSpeed()
    {
        SoundManager.PlaySound(Sounds.ButtonTap);

        var speed = SettingsAccessLayer.GetSpeed();
        if (speed == GameSpeed.Normal) {
            speed = GameSpeed.Fast;
        } else if (speed == GameSpeed.Fast) {
            speed = GameSpeed.Zippy;
        } else if (speed == GameSpeed.Zippy) {
            speed = GameSpeed.Normal;
        }
        SettingsAccessLayer.UpdateGameSpeed(speed);

        RefreshSpeedImage();
    }
}
