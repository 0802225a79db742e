using Newtonsoft.Json;

namespace Rummy500
{
	/// <summary>
	/// Used to record a hand score and a MeldScore
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class HandScore
	{
		[JsonProperty]
		private int[] meldPoints;

		[JsonProperty]
		private int[] handPoints;

		[JsonConstructor]
		public HandScore ()
		{
			// Initialize meld score
			this.meldPoints = new int[2];
			this.meldPoints [0] = 0;
			this.meldPoints [1] = 0;

			// Initialize hand score
			this.handPoints = new int[2];
			this.handPoints [0] = 0;
			this.handPoints [1] = 0;
		}

		/// <summary>
		/// Gets or sets the meld points.
		/// </summary>
		/// <value>The meld points.</value>
		public int[] MeldPoints 
		{
			get { return meldPoints; }
			set { meldPoints = value; }
		}
					
		/// <summary>
		/// Gets or sets the hand points.
		/// </summary>
		/// <value>The hand points.</value>
		public int[] HandPoints 
		{
			get { return handPoints; }
			set { handPoints = value; }
		}
	}
}
