/*
 * Shows the player's current level in an animated alert. Start triggers the slide-in through the
 * isForfeit animator flag, ContinueSelected sets dismiss, and the animation's DismissAnimationDone
 * raises AlertDone so the owner can destroy it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class LevelUpAlert : MonoBehaviour
{
    public Text levelLabel;

    public event Action AlertDone;

    void Start()
    {
        int level = PlayerManager.GetCurrentLevel();
        levelLabel.text = level.ToString();

        // Slide in
        Animator animator = GetComponent<Animator>();
        animator.SetBool("isForfeit", true);
    }

    public void DismissAnimationDone()
    {
        if (AlertDone != null) {
            AlertDone();
        }
    }

    public void ContinueSelected()
    {
        SoundManager.PlaySound(Sounds.ButtonTap);

        // Slide out and destroy
        Animator animator = GetComponent<Animator>();
        animator.SetBool("dismiss", true);
    }

    public void ShareSelected()
    {
        SoundManager.PlaySound(Sounds.ButtonTap);
    }
}
