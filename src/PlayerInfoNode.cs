/*
 * Shows the player's name, picture, level and level-progress bar, and refreshes them whenever
 * PlayerManager raises PlayerInfoUpdated. UpdatePlayerInfo reads all its data from PlayerManager.
 * While PlayerManager is loading, it shows a placeholder and has PlayerManager.Initialize call it
 * back. Otherwise it sets the overlay and child Animator for the connection state, then applies
 * the level and fill either at once or through the coroutines. Taps play a sound and raise
 * PlayerInfoSelected.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerInfoNode : MonoBehaviour {

  public Image playerImage;
  public Text nameLabel;
  public Text levelLabel;
  public Image fillImage;
  public Image overlayImage;
  public bool animatedUpdates;

  public event System.Action PlayerInfoSelected;
  public event System.Action PlayerInfoLevelUp;

  private float currentFill;
  /// <summary>
  /// Starts at -1 so the first update with any real level counts as a change and writes the label.
  /// </summary>
  private int currentLevel = -1;

  private void Start() {
   
    // Not animated, so the first display sets the bar straight to its value instead of sweeping.
    UpdatePlayerInfo(false);
    PlayerManager.PlayerInfoUpdated += this.OnPlayerInfoUpdated;
  }

  private void OnPlayerInfoUpdated () {
    UpdatePlayerInfo(animatedUpdates);
  }

  private void OnDestroy() {
    // Unsubscribing matters because the event is static and would otherwise keep calling this
    // destroyed node.
    PlayerManager.PlayerInfoUpdated -= this.OnPlayerInfoUpdated;
  }

  public void UpdatePlayerInfo(bool animated) {
    // First check if the player netstate is loading
    if (PlayerManager.GetCurrentState() == PlayerManager.State.Loading) {
      nameLabel.text = "Loading...";
      playerImage.sprite = PlayerManager.GetPlayerImage();
      overlayImage.sprite = Resources.Load("Player/OfflineCameoTimer", typeof(Sprite)) as Sprite;
      overlayImage.gameObject.SetActive(true);

      // The callback repeats the update with the same animated flag once initialization completes;
      // the early return skips the rest meanwhile.
      PlayerManager.Initialize(() => {
        UpdatePlayerInfo(animated);
      });
      return;
    }

    if (PlayerManager.GetAccountType() == PlayerManager.AccountType.None) {
      return;
    }

    nameLabel.text = PlayerManager.GetPlayerName();
    playerImage.sprite = PlayerManager.GetPlayerImage();
    
    int level = PlayerManager.GetCurrentLevel();
    float fill = PlayerManager.GetLevelCompletionPercent();

    if (PlayerManager.GetCurrentState() == PlayerManager.State.Loading) {
      overlayImage.sprite = Resources.Load("Player/OfflineCameoTimer", typeof(Sprite)) as Sprite;
      overlayImage.gameObject.SetActive(true);

      Animator anim = GetComponentInChildren<Animator>();
      anim.SetBool("start", true);

    } else if (PlayerManager.GetCurrentState() == PlayerManager.State.Offline) {
      overlayImage.sprite = Resources.Load("Player/ConnectionLost", typeof(Sprite)) as Sprite;
      overlayImage.gameObject.SetActive(true);
      
      Animator anim = gameObject.GetComponentInChildren<Animator>();
      anim.SetBool("start", false);
      transform.rotation = Quaternion.identity;
      
    }
    else {
      overlayImage.gameObject.SetActive(false);
      Animator anim = GetComponentInChildren<Animator>();
      anim.SetBool("start", false);
      transform.rotation = Quaternion.identity;
    }

    // Update state
    if (level != currentLevel || fill != currentFill) {
      if (animated) {
        if (level != currentLevel) {
          // Taken at once, so an update during the animation does not start a second level-up.
          currentLevel = level;
          StartCoroutine(AnimateLevelUp());
        }
        else {
          StartCoroutine(AnimateToFill(fill));
        }
      }
      else {
        levelLabel.text = "Level " + level;
        // The bar width is its x scale, so a fill of 0.4 shows 40% of the full bar at scale 1.
        fillImage.transform.localScale = new Vector3(fill, 1, 1);
        currentFill = fill;
        currentLevel = level;
      }  
    }
  }

  /// <summary>
  /// Sweeps the bar to full, shows the new level and raises PlayerInfoLevelUp. It then restarts the
  /// bar near empty and sweeps it to the new level's completion.
  /// </summary>
  public IEnumerator AnimateLevelUp() {
    yield return StartCoroutine(AnimateToFill(1));

    int level = PlayerManager.GetCurrentLevel();
    levelLabel.text = "Level " + level;

    if (PlayerInfoLevelUp != null) {
      PlayerInfoLevelUp();
    }

    fillImage.transform.localScale = new Vector3(.01f, 1, 1);

    float fill = PlayerManager.GetLevelCompletionPercent();
    yield return StartCoroutine(AnimateToFill(fill));

    currentLevel = level;
  }

  public IEnumerator AnimateToFill(float fill) {

    iTween.ScaleTo(fillImage.gameObject, iTween.Hash("x", fill, "time", 1.0f, "isLocal", true));
    // The wait matches the one-second tween, so currentFill changes only after the bar reaches its
    // target.
    yield return new WaitForSeconds(1.0f);
    currentFill = fill;

  }

  public void PlayerInfoTapped () {
    SoundManager.PlaySound(Sounds.ButtonTap);

    if (PlayerInfoSelected != null) {
      PlayerInfoSelected();
    }
  }

}
