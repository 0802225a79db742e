/*
 * Shows a player's name, score, meld points and deadwood in text labels, each setter writing its
 * label directly.
 */
using UnityEngine; 
using Rummy500; 
using UnityEngine.UI;

public class PlayerInfo : MonoBehaviour {
	#region Public Properties
	public Text playerName;
	public Text scoreLabel;
	public Text deadwoodLabel;
	public Text meldLabel;
	#endregion

	#region Startup Methods
	void Start () 
	{
	}

	public void LoadPlayer(Player player)
	{
		playerName.text = player.Name;
    }

	public void UpdateScore(int score)
	{
		scoreLabel.text = score.ToString ();
	}

	public void SetMeld(int meld)
	{
		meldLabel.text = meld.ToString ();
	}

	public void SetDeadwood(int deadwood)
	{
		if (deadwoodLabel != null) {
			// The deadwood label is optional. Nonzero deadwood gets a minus sign, so 12 shows as
			// "-12" and zero as "0".
			if (deadwood == 0) {
				deadwoodLabel.text = deadwood.ToString ();
			} else {
				deadwoodLabel.text = "-" + deadwood.ToString();
			}
		}
	}
	#endregion
}
