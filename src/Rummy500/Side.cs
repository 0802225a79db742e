namespace Rummy500
{
	/// <summary>
	/// The person playing sits in seat One, the computer opponent in seat Two.
	/// </summary>
	public static class Side
	{
		public const PlayerId Player = PlayerId.One;
		public const PlayerId Opponent = PlayerId.Two;
	}
}
