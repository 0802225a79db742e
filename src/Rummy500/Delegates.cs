/*
 * Declares the callback signatures the game uses to report a move, a resumed or newly started
 * game, and a chosen meld, rank or suit.
 */
using CardLibrary;

namespace Rummy500
{
	public delegate void MakeMoveEventHandler(object sender, Move move);

	public delegate void ResumeGameEventHandler(object sender);

	public delegate void StartGameEventHandler(object sender);

	public delegate void MeldSelectedEventHandler(RummyMeld meld);

	public delegate void RankSelectedEventHandler(RummyMeld meld);

	public delegate void SuitSelectedEventHandler(PlayingCard card);
}
