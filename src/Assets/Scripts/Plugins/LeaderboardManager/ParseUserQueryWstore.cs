/*
 * Each OrderByDescending call attaches another anonymous handler with an empty body to the static
 * WstoreInterop.OrderOut event, so subscriptions accumulate across calls.
 */
using UnityEngine;
using System;
using Assets.Scripts.Plugins.LeaderboardManager.ParseWrapper.WStore_WrapperImpl;

namespace Assets.Scripts.Plugins.LeaderboardManager
{
	public class ParseUserQueryWstore
	{
        static EventHandler nr;

		public static void OrderByDescending( string key, System.Func<int> cb)
		{
			WstoreInterop.OrderOut += delegate(object sender, EventArgs args) {

			};
		}
	}
}
