/*
 * Runs a forfeit confirmation dialog through its Animator. Each button plays a tap sound, records
 * the choice and sets the dismiss flag. DismissAnimationDone then raises ForfeitAccepted or
 * ForfeitCanceled according to that choice.
 */
using UnityEngine;
using System;

public class ForfeitAlertDialog : MonoBehaviour 
{
  public event Action ForfeitAccepted;
  public event Action ForfeitCanceled;
  
  /// <summary>
  /// Holds the last button choice until DismissAnimationDone reads it. If no button was pressed it
  /// stays false, so a cancel is reported.
  /// </summary>
  bool isForfeit = false;
  
  // Use this for initialization
  void Start () 
  {
    Animator anim = GetComponent<Animator>();
    anim.SetBool("isForfeit", true);
  }
  
  public void DismissAnimationDone()
  {
    if(isForfeit)
    {
      if(ForfeitAccepted != null)
        ForfeitAccepted();
    }
    else
    {
      if(ForfeitCanceled != null)
        ForfeitCanceled();  
    }
  }
  
  public void ForfeitSelected()
  {
    SoundManager.PlaySound(Sounds.ButtonTap);
    isForfeit = true;
    Animator anim = GetComponent<Animator>();
    anim.SetBool("dismiss", true);
  }
  
  public void CancelSelected()
  {
    SoundManager.PlaySound(Sounds.ButtonTap);
    isForfeit = false;
    Animator anim = GetComponent<Animator>();
    anim.SetBool("dismiss", true);
  }
}
