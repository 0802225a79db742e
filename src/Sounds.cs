/// <summary>
/// The sound effects; SoundManager loads each from the clip of the same name.
/// </summary>
public enum Sounds
{
	ButtonTap,
	CardFlip,
	CardSlide,
	DealingCards,
	Lost,
	PieceMove,
	SndGin,
	SndKnock,
	SndPlayerPass,
	Won
}
