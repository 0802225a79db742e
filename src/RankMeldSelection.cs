/*
 * Lets the player choose how the wildcards in a meld map. Each mapping from GetPossibleMappings is
 * shown in its own fan. LoadMeld resets the fans, stores the meld and its mappings, shows the
 * third button only for three mappings, and fills the fans. A selection rebuilds that same meld
 * from the chosen mapping, raises MeldSelected with it, and resets. The selection handlers rely on
 * the state LoadMeld stored, so they must follow it.
 */
using System; 
using System.Collections.Generic; 
using UnityEngine; 
using Rummy500; 
using CardLibrary;

public class RankMeldSelection : MonoBehaviour
{
	#region Handler Events
	public event RankSelectedEventHandler MeldSelected;
	#endregion

	#region Public Properties
	[Header("Card Fans")]
	public Transform[] meldFanTransforms;
    public Transform[] meldButtons;
	public Transform middleImage;
    #endregion

    #region Private Properties
    private CardFanController[] meldFans;
    private RummyMeld meld;
    private List<CardCollection> maps;
    #endregion
    
    #region Startup Methods
    
	void Start()
	{
	}

    private void Initialize()
    {
        if (meldFans == null)
        {
            meldFans = new CardFanController[meldFanTransforms.Length];
            var i = 0;
            for (i = 0; i < meldFanTransforms.Length; i++)
            {
                meldFans[i] = meldFanTransforms[i].GetComponent<CardFanController>();
            }
        }

        // Only the meld reference is cleared; maps keeps the last mappings until the next
        // LoadMeld.
        meld = null;
        foreach (var fan in meldFans)
        {
            fan.Clear();
        }
    }

    public void LoadMeld(RummyMeld rankMeld)
    {
        Initialize();
        meld = rankMeld;
        maps = meld.GetPossibleMappings();
		// The third button and the middle divider show only when there are three mappings.
		meldButtons[2].gameObject.SetActive(maps.Count >= 3);
		middleImage.gameObject.SetActive(maps.Count >= 3);
        var mapIndex = 0;
        // Mapping i fills fan i, so there must be no more mappings than fans.
        for (mapIndex = 0; mapIndex < maps.Count; mapIndex++)
        {
            var meldCollection = maps[mapIndex];
            foreach (var card in meldCollection)
            {
                var cc = CardFactory.controllerForCard(card);
                cc.transform.SetParent(transform, false);
                cc.transform.localPosition = meldFans[mapIndex].transform.localPosition;
                meldFans[mapIndex].Add(cc);
            }
            meldFans [mapIndex].RearrangeCards (false);
        }
        foreach (var button in meldButtons)
        {
            button.SetAsLastSibling();
        }
    }

    public void FirstRankSelected()
    {
        // The meld passed to LoadMeld is changed in place: its wildcards are removed, then the
        // chosen mapping's cards are appended. The event carries that same object.
        meld.ClearWildcards();
        meld.AppendCardsFromCollection(maps[0]);
        if (MeldSelected != null)
        {
            MeldSelected(meld);
        }
        // The event is raised before Initialize, because Initialize nulls the meld.
        Initialize();
    }

    public void SecondRankSelected()
    {
        meld.ClearWildcards();
        meld.AppendCardsFromCollection(maps[1]);
        if (MeldSelected != null)
        {
            MeldSelected(meld);
        }
        Initialize();
    }

    public void ThirdRankSelected()
    {
        meld.ClearWildcards();
        // This needs at least three mappings; LoadMeld hides the third button otherwise.
        meld.AppendCardsFromCollection(maps[2]);
        if (MeldSelected != null)
        {
            MeldSelected(meld);
        }
        Initialize();
    }
    #endregion
}
