/*
 * Runs a Unity alert through its Animator: Start sets the opening flag, either button sets the
 * dismiss flag, and DismissAnimationDone raises AlertDone to any listener.
 */
using UnityEngine;
using System;

public class FacebookEnableAlert : MonoBehaviour 
{
  public event Action AlertDone;  
  
  // Use this for initialization
  void Start () 
  {
    Animator anim = GetComponent<Animator>();
    anim.SetBool("isForfeit", true);
  }
  
  public void DismissAnimationDone()
  {
    if(AlertDone != null)
      AlertDone();  
  }
  
  public void NoThanksSelected()
  {
    SoundManager.PlaySound(Sounds.ButtonTap);
    Animator anim = GetComponent<Animator>();
    anim.SetBool("dismiss", true);
  }
  
  public void ConnectSelected()
  {
    SoundManager.PlaySound(Sounds.ButtonTap);
    
    // A failed login leaves the alert open, because the dismiss flag is set only when the
    // callback's error is null or empty.
    PlayerManager.LoginWithFacebook(delegate (string error) 
    {
      if(string.IsNullOrEmpty(error))
      {
        Animator anim = GetComponent<Animator>();
        anim.SetBool("dismiss", true);
      }
    });
  }
}
