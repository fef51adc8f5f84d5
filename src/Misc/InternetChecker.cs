/*
 * Tracks whether the device reports any network reachability and raises ConnectionStatusChanged
 * only when that state flips. While AutoCheckOnLost is true, Update counts down unscaled time and
 * calls Check every five seconds. Check maps Application.internetReachability to a boolean and
 * passes it to the private handlers, which update IsInternetAvailable. Instance refers to the most
 * recently awakened component.
 */
using System;

using UnityEngine;

namespace Misc
{
	public class InternetChecker : MonoBehaviour
	{
		private const float kWaitingTime = 5f;
		/// <summary>
		/// Countdown in seconds that starts at zero, so the first Update with AutoCheckOnLost true
		/// runs Check at once.
		/// </summary>
		private float _time;
		
		public event Action ConnectionStatusChanged;
		
		public static InternetChecker Instance { get; private set; }
		
		public bool AutoCheckOnLost { get; set; }
		public bool IsInternetAvailable { get; private set; }
		
		private void Awake()
		{
			AutoCheckOnLost = true;
			Instance        = this;
		}
		
		public void Check()
		{
			bool isInternetAvailable;
			
			// ReSharper disable once SwitchStatementMissingSomeCases
			switch (Application.internetReachability)
			{
				case NetworkReachability.ReachableViaLocalAreaNetwork:
					isInternetAvailable = true;
					break;
				case NetworkReachability.ReachableViaCarrierDataNetwork:
					isInternetAvailable = true;
					break;
				default:
					isInternetAvailable = false;
					break;
			}
			
			if (isInternetAvailable)
				InternetAvailable();
			else
				InternetIsNotAvailable();
		}
		
		private void Update()
		{
			if (!AutoCheckOnLost)
				return;
			
			// Unscaled time keeps the checks running while Time.timeScale is zero.
			_time -= Time.unscaledDeltaTime;
			
			if (_time >= 0)
				return;
			
			_time = kWaitingTime;
			Check();
		}
		
		private void InternetIsNotAvailable()
		{
			_time = kWaitingTime;
			
			// IsInternetAvailable starts false, so a first check that finds no network raises no
			// event.
			if (!IsInternetAvailable)
				return;
			
			IsInternetAvailable = false;
			OnConnectionStatusChanged();
		}
		
		private void InternetAvailable()
		{
			if (IsInternetAvailable)
				return;
			
			IsInternetAvailable = true;
			OnConnectionStatusChanged();
		}
		
		private void OnConnectionStatusChanged()
		{
			if (ConnectionStatusChanged != null)
				ConnectionStatusChanged();
		}
	}
}
