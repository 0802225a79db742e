/*
 * Runs a tabbed instructions dialog. Choosing a tab destroys the current page copy and
 * instantiates that tab's page prefab into the scroll content. It then highlights the tab's image,
 * fits the content height, and scrolls to the top. DialogDone is raised by the dismiss button or
 * by the Escape key.
 */
using System;
using UnityEngine;
using Rummy500;

public class InstructionsDialog : MonoBehaviour
{
    #region Handler Events
    public event Action DialogDone;
    #endregion

    #region Public Properties
    [Header("Button Images")]
    public Transform[] selectedImages;

    [Header("Instruction Pages")]
    public UnityEngine.UI.ScrollRect scrollRect;
    public RectTransform contentPage;
    public Transform[] pages;
    #endregion

    #region Private Properties
    private RectTransform activePage;
	private float initialSize;
    #endregion
    
    #region Startup Methods
    
	void Start()
	{
		// Read before any page is added, this height becomes the minimum content height for every
		// page.
		initialSize = contentPage.sizeDelta.y;
        InstructionsSelected(InstructionsType.Overview);
	}

	void InstructionsSelected(InstructionsType type)
	{
		SoundManager.PlaySound(Sounds.ButtonTap);
		if (activePage != null) {
			DestroyObject(activePage.gameObject);
		}
		// The enum value indexes both selectedImages and pages, so both arrays must follow
		// InstructionsType's order.
		var index = (int)type;
		for (int i = 0; i < selectedImages.Length; i++) {
			selectedImages[i].gameObject.SetActive(i == index);
		}
		// Page roots must be RectTransforms; otherwise the `as` cast yields null and the next line
		// throws.
		activePage = Instantiate (pages [index]) as RectTransform;
		activePage.SetParent(contentPage, false);
		activePage.gameObject.SetActive(true);
		activePage.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		// Example: with an 800 initial height, a 1200-tall page sets the content to the page's
		// size, width included. A 500-tall page keeps the content 800 tall.
		if (activePage.sizeDelta.y > initialSize) {
			contentPage.sizeDelta = activePage.sizeDelta;
		}
		else {
			contentPage.sizeDelta = new Vector2(contentPage.sizeDelta.x, initialSize);
		}
		// A normalized y of 1 is the top of a ScrollRect, so each new page opens at its start.
		scrollRect.normalizedPosition = new Vector2(scrollRect.normalizedPosition.x, 1.0f);
	}

	void Update()
	{
		if (Input.GetKeyDown (KeyCode.Escape)) {
			if (DialogDone != null) {
				DialogDone();
			}
		}
	}
    #endregion

    #region Supporting Methods
	public void DismissSelected()
	{		
		SoundManager.PlaySound(Sounds.ButtonTap);
		if (DialogDone != null) {
			DialogDone();
		}
	}

	public void OverviewSelected()
	{
		InstructionsSelected(InstructionsType.Overview);
	}

	public void ScoringSelected()
	{
		InstructionsSelected(InstructionsType.Scoring);
	}

	public void GamePlaySelected()
	{
		InstructionsSelected(InstructionsType.GamePlay);
	}

	public void CreditsSelected()
	{
		InstructionsSelected(InstructionsType.Credits);
	}
    #endregion
}
