using Newtonsoft.Json;
using System;

namespace TennisUmpire.DTO
{
	/// <summary>
	/// Metrics about a particular point especially attributed to a winning player
	/// </summary>
	[JsonObject]
	public class PointStatRecord
	{
        /// <summary>
        /// For player stats
        /// </summary>
		public Player Player { get; set; }

		/// <summary>
		/// Key/value pair of a certain metric
		/// </summary>
		public PointStatFact StatFact { get; set; }

		//
		// A list of various video-assistant metrics. May contain errors if not enough information is given.
		//

		/// <summary>
		/// Which hand did the player use nor to play the shot
		/// </summary>
		public Hand? Hand { get; set; }

		/// <summary>
		/// See <c>StrokeType</c>
		/// </summary>
		public StrokeType? Stroke { get; set; }

		/// <summary>
		/// See <c>MissType</c>
		/// </summary>
		public MissType? Miss { get; set; }

		/// <summary>
		/// Location of the ball at the impact
		/// </summary>
		public ShotZone? Zone { get; set; }

		/// <summary>
		/// Target of the hitting shot
		/// </summary>
		public Direction? Direction { get; set; }

		/// <summary>
		/// Type of ball spin
		/// </summary>
		public SpinType? Spin { get; set; }

		/// <summary>
		/// Next play after opponent's return of serve
		/// </summary>
		public BallPlay? Play { get; set; }
	}
}
