/*
 * Round-over banner driven by its Animator. The Done button only sets the animator's skip flag,
 * and NotificationDone is raised when DismissAnimationDone is called.
 */
using System;
using UnityEngine;
using Rummy500;
using CardLibrary;

public class RoundOverNotification : MonoBehaviour
{
    #region Handler Events
    public event Action NotificationDone;
    #endregion

    #region Public Properties
    public UnityEngine.UI.Text notificationText;
    #endregion

    #region Startup Methods
    void Start()
    {
    }
    #endregion

    #region Supporting Methods
    public void DismissAnimationDone()
    {
        if (NotificationDone != null) {
            NotificationDone();
        }
    }

    public void DoneButtonTapped()
    {
        // An Animator is required on this same object, or the call throws.
        Animator animator = GetComponent<Animator>();
        animator.SetBool("skip", true);
    }
    #endregion
}
