using System;

namespace Assets.Scripts.Plugins.LeaderboardManager
{
	public class ParseUserQueryWp8
	{
		public static void OrderByDescdending( string key, System.Func<int> cb)
		{	
		}
	}
}
