/*
 * Holds one leaderboard row; the constructor makes Name and Picture empty strings instead of null,
 * and Rank starts at -1.
 */
using System;

namespace Game.LeaderBoard
{
	public class UserRank
	{
		public bool isMe;
		public string Name;
		public int Score;
		public long FacebookId;
		public string Picture;
		public string Country;
		public DateTime UpdatedTime;
		public int Rank = -1;

		public UserRank()
		{
			Name = string.Empty;
			Picture = string.Empty;
		}
	}
}
