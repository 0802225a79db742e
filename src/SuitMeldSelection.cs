/*
 * Asks which of two suits a joker takes in a meld of a given rank. LoadSuitSelection stores the
 * joker, rank and both suits, shows the matching suit images, and raises the buttons above the
 * cards. Either selection applies the wild transform to the joker with that suit and the stored
 * rank, then raises SuitSelected with the same card. No state is cleared after a selection.
 */
using UnityEngine;
using Rummy500;
using CardLibrary;

public class SuitMeldSelection : MonoBehaviour
{
	#region Handler Events
	public event SuitSelectedEventHandler SuitSelected;
	#endregion

	#region Public Properties
	public Transform[] suitButtons;
	public Transform[] suitSprites;
	public Sprite[] suitImages;
	#endregion

	#region Private Properties
	CardLibrary.PlayingCard card;
	int rank;
	PlayingCardSuit firstSuit;
	PlayingCardSuit secondSuit;
    #endregion
    
    #region Startup Methods
    
	void Start()
	{
	}
    #endregion

    #region Supporting Methods
    public void LoadSuitSelection(PlayingCard joker, int meldRank, PlayingCardSuit firstChoice, PlayingCardSuit secondChoice)
    {
        card = joker;
        rank = meldRank;
        firstSuit = firstChoice;
        secondSuit = secondChoice;
        // suitImages is indexed by the suit's enum value, so it must follow PlayingCardSuit's
        // order.
        suitSprites[0].GetComponent<UnityEngine.UI.Image>().sprite = suitImages[(int)firstChoice];
        suitSprites[1].GetComponent<UnityEngine.UI.Image>().sprite = suitImages[(int)secondChoice];
        foreach (var button in suitButtons)
        {
            button.SetAsLastSibling();
        }
    }

    public void FirstSuitSelected()
    {
        // The joker is changed in place before the event, so handlers receive the already
        // transformed card.
        card.ApplyWildTransform(firstSuit, rank);
        if (SuitSelected != null)
        {
            SuitSelected(card);
        }
    }

    public void SecondSuitSelected()
    {
        card.ApplyWildTransform(secondSuit, rank);
        if (SuitSelected != null)
        {
            SuitSelected(card);
        }
    }
    #endregion
}
