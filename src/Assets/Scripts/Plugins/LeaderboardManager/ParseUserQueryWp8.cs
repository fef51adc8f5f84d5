/*
 * Declares the same static OrderByDescending signature, taking a key and an int-returning
 * callback.
 */
using System;

namespace Assets.Scripts.Plugins.LeaderboardManager
{
	public class ParseUserQueryWp8
	{
		public static void OrderByDescending( string key, System.Func<int> cb)
		{	
		}
	}
}
