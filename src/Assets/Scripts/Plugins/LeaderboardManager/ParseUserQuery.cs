using UnityEngine;

namespace Assets.Scripts.Plugins.LeaderboardManager
{
	public class ParseUserQuery
	{
		public static void OrderByDescdending( string key, System.Func<int> cb)
		{
		}
	}
}
