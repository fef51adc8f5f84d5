/*
 * Offers static OrderIn and OrderOut events, which keep their subscribers for the process
 * lifetime, beside static methods for a key-and-callback request and an int result.
 */
using System;

namespace Assets.Scripts.Plugins.LeaderboardManager.ParseWrapper.WStore_WrapperImpl
{
	public class WstoreInterop
	{
		public static event EventHandler OrderIn;
		public static event EventHandler OrderOut;

		public static void OrderByDescdening(string key, Func<int> cb)
		{
		}

		public static void OrderByDescdeingRes( int res )
		{
		}
	}
}
