/*
 * Lets the player choose which of two melds receives a layoff. LoadMelds resets the fans, builds
 * card controllers for the first two melds, fans them out, and raises the buttons above them. A
 * selection raises MeldSelected with that meld and then resets, which clears the fans and drops
 * the meld list.
 */
using System.Collections.Generic; 
using UnityEngine; 
using Rummy500; 
using CardLibrary;

public class LayoffMeldSelection : MonoBehaviour
{
	#region Handler Events
	public event MeldSelectedEventHandler MeldSelected;
	#endregion

	#region Public Properties
	[Header("Card Fans")]
	public Transform[] meldFanTransforms;
    public Transform[] meldButtons;
    #endregion

    #region Private Properties
    private CardFanController[] meldFans;
    private List<RummyMeld> melds;
    #endregion

    #region Startup Methods
    void Start()
	{
	}

    private void Initialize()
    {
        // The fan controllers are looked up once, on the first Initialize, and reused afterwards.
        if (meldFans == null)
        {
            meldFans = new CardFanController[meldFanTransforms.Length];
            var i = 0;
            for (i = 0; i < meldFanTransforms.Length; i++)
            {
                meldFans[i] = meldFanTransforms[i].GetComponent<CardFanController>();
            }
        }

        // The meld list is dropped here, so selection handlers must raise their event before
        // calling Initialize.
        melds = null;
        foreach (var fan in meldFans)
        {
            fan.Clear();
        }
    }

    public void LoadMelds(List<RummyMeld> layoffMelds)
    {
        Initialize();
        melds = layoffMelds;
        var meldIndex = 0;
        // Only two melds are shown: the list needs at least two entries and any extra are ignored.
        // At least two fan transforms are also required.
        for (meldIndex = 0; meldIndex < 2; meldIndex++)
        {
            var meld = melds[meldIndex];
            foreach (var card in meld.Cards)
            {
                var cc = CardFactory.controllerForCard(card);
                cc.transform.SetParent(transform, false);
                cc.transform.localPosition = meldFans[meldIndex].transform.localPosition;
                meldFans[meldIndex].Add(cc);
            }
            meldFans [meldIndex].RearrangeCards (false);
        }
        foreach (var button in meldButtons)
        {
            // The last sibling draws on top and gets UI raycasts first, so the buttons stay
            // clickable above the new cards.
            button.SetAsLastSibling();
        }
    }

    public void FirstMeldSelected()
    {
        if (MeldSelected != null)
        {
            MeldSelected(melds[0]);
        }
        Initialize();
    }

    public void SecondMeldSelected()
    {
        if (MeldSelected != null)
        {
            MeldSelected(melds[1]);
        }
        Initialize();
    }
    #endregion
}
