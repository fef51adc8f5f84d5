/*
 * Declares a static OrderByDescending that takes a key and a callback returning an int.
 */
using UnityEngine;

namespace Assets.Scripts.Plugins.LeaderboardManager
{
	public class ParseUserQuery
	{
		public static void OrderByDescending( string key, System.Func<int> cb)
		{
		}
	}
}
