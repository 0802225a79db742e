using UnityEngine;
using System;
using Rummy500;

/// <summary>
/// Main menu scroll manager. Checks if resume game menu card is visible.
/// </summary>
public class MainMenuScrollManager : MonoBehaviour 
{
	/// <summary>
	/// List of all main menu cards.
	/// </summary>
	public RectTransform[] mainMenuCards;

	/// <summary>
	/// When this scene starts, hide resume game card if no game is currently active
	/// </summary>
	private void Start()
	{
		// Only the first card carrying a ResumeGameMenuCard is handled; any later ones keep their
		// editor state.
		for (int i = 0; i < mainMenuCards.Length; ++i)
		{
			var card = mainMenuCards[i].GetComponent<ResumeGameMenuCard>();

			// Once card is found, check for resume game state, hide/set or skip.
			if (card != null)
			{
				// A null board means no saved single-player game, so the resume card is hidden.
				var board = GameAccessLayer.SavedGame(GameType.Single);
				if (board == null)
				{
					card.gameObject.SetActive(false);
				}
				else
				{
					card.gameObject.SetActive(true);
					// Setting Board refreshes the card's sprites and score labels, so the card
					// must hold a valid board from here on.
					card.Board = board;
				}

				// Break out of loop, card found and update.
				break;
			}
		}
	}
}
