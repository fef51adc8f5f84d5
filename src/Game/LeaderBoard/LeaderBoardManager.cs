/*
 * Keeps three leaderboard lists (friends, global and same-country) built from Parse user records,
 * places the local player's own entry into them, and pushes the player's best score to Parse.
 * Lookups run Parse queries whose continuations hand results to AddToGetResults; the UpdateRank
 * coroutine then delivers them every half second through ProcessGetResults, in the same loop that
 * pushes scores and finishes login. A Facebook login change starts LogInParseWithFB, which sets
 * _parseUser and _getMe; ProcessParseUserLogin then reconciles the server score with the stored
 * profile score. Global and local lookups keep one window of rows and its start index, so nearby
 * requests can be answered from memory.
 */
using Facebook.MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Parse;
using Object = System.Object;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Linq;
using System.Runtime.CompilerServices;
using UI.Views;
using Game.Facebook;
using Core;

namespace Game.LeaderBoard
{
	/// <summary>
	/// Unity component with this lifecycle: Awake resets push state and sets Instance, OnEnable
	/// starts the polling coroutine, and Start builds the player's entry and subscribes to
	/// connectivity and Facebook login events.
	/// </summary>
	public class LeaderBoardManager : MonoBehaviour
	{
		/// <summary>
		/// Fail comes with an empty or partial list; cached and merged paths report Success.
		/// </summary>
		public enum ResponseCode
		{
			Success = 0,
			Fail = 1,
		}

		/// <summary>
		/// Set in Awake and again when UpdateRank starts, so the most recently started component is
		/// the one exposed.
		/// </summary>
		public static LeaderBoardManager Instance { get; private set; }
		/// <summary>
		/// Requested ranges narrower than this are widened on both sides before querying. Example:
		/// start 50, end 70 gives offset (200 - 20) / 2 = 90, so newStart is -40, clamped to 0, and
		/// newEnd is 160.
		/// </summary>
		private const int kParseQuerySize = 200;
		/// <summary>
		/// Minimum gap between server score pushes. _lastPushRankTime starts at DateTime.MinValue,
		/// so the first push is not held back.
		/// </summary>
		TimeSpan kPushRankInterval = new TimeSpan(0,15,0);
		/// <summary>
		/// Raised from ProcessParseUserLogin on the coroutine, after _myRank has been filled from
		/// the Parse record.
		/// </summary>
		public EventHandler FacebookMeLogin;
		/// <summary>
		/// Written by the login coroutine and read inside task continuations; most readers copy it
		/// to a local before the null check so it cannot change between the check and the use.
		/// </summary>
		volatile ParseUser _parseUser;
		/// <summary>
		/// Highest score waiting to be pushed. It is -1 after Awake, and SendRankOf only ever
		/// raises it.
		/// </summary>
		int _rankToPush;
		/// <summary>
		/// When set, the next ProcessPushingRank first copies _rankToPush into the stored profile
		/// score.
		/// </summary>
		bool _isLocalSave;
		/// <summary>
		/// Set after a Parse login; ProcessParseUserLogin clears it, so the follow-up runs once per
		/// login.
		/// </summary>
		bool _getMe;
		bool _isInternetAvailable;

		/// <summary>
		/// Highest first-row score seen so far on each tab. They only grow, and
		/// UpdateRanksCacheWithLocalMe uses them to decide when the player belongs above every
		/// fetched row.
		/// </summary>
		int _maxGlobalsFirstScore = 0;
		int _maxFriendsFirstScore = 0;
		int _maxLocalsFirstScore = 0;
		
		DateTime _lastPushRankTime;

		/// <summary>
		/// Friend rows gathered across requests; the list also serves as the lock for itself.
		/// </summary>
		List<UserRank> _friendsCache = new List<UserRank>();

		public LeaderBoardScrollList leaderBoard;

		/// <summary>
		/// Rows of one global window; element 0 is absolute board index _globalsCacheOffset.
		/// </summary>
		List<UserRank> _globalsCache = new List<UserRank>();
		int _globalsCacheOffset;
		/// <summary>
		/// Set to -1 when the query filled the whole window, or to the row count when it came back
		/// short. The cache branch requires a positive value, so only a short window (one that
		/// reached the end of the board) is reused.
		/// </summary>
		int _globalsCacheSize;

		List<UserRank> _localsCache = new List<UserRank>();
		int _localsCacheOffset;
		int _localsCacheSize;

		/// <summary>
		/// The local player's entry: created in Start, replaced on Parse login, and inserted into
		/// lists while the player has no authenticated Parse user.
		/// </summary>
		UserRank _myRank;

		FacebookManager fbInstance;

		private int firstUserRank = -1;

		/// <summary>
		/// Queue of (callback, (rows, code)) pairs. AddToGetResults fills it under lock from task
		/// continuations, and ProcessGetResults drains it on the coroutine.
		/// </summary>
		readonly List<KeyValuePair<Action<List<UserRank>, ResponseCode>, KeyValuePair<List<UserRank>, ResponseCode>>> _getResults = new List<KeyValuePair< Action< List<UserRank>, ResponseCode >, KeyValuePair< List<UserRank>, ResponseCode > > >();

		/// <summary>
		/// Each row holds picture, display name, score, facebook id, email, username and password
		/// at indexes 0 to 6, as CreateTestUsers reads them.
		/// </summary>
		readonly object[][] _testRanks = new object[][] {
			new object[] { "https://pictures.example/user1.jpg", "user 1", 10, 212501825484548L, "user1@mail.com", "user1", "user1_22", new DateTime(2014, 10, 20) },
			new object[]{ "https://pictures.example/user2.jpg", "user 2", 22, 117282621789322L, "user2@mail.com", "user2", "user2_22", new DateTime(2014, 10, 21) },
			new object[]{ "https://pictures.example/user3.jpg", "user 3", 22, 106038152913847L, "user3@mail.com", "user3", "user3_22", new DateTime(2014, 10, 23) },
			new object[]{ "https://pictures.example/user4.jpg", "user 4", 37, 10201584453715617L, "user4@mail.com", "user4", "user4_22", new DateTime(2014, 10, 31) },
			new object[]{ "https://pictures.example/user5.jpg", "user 5", 5, 179715138734561L, "user5@mail.com", "user5", "user5_22", new DateTime(2014, 10, 31) },
			new object[]{ "https://pictures.example/user6.jpg", "user 6", 6, 172313719610889L, "user6@mail.com", "user6", "user6_22", new DateTime(2014, 10, 31) },
			new object[]{ "https://pictures.example/user7.jpg", "user 7", 88, 100481029982047L, "user7@mail.com", "user7", "user7_22", new DateTime(2014, 10, 31) },
			new object[]{ "https://pictures.example/user8.jpg", "user 8", 92, 104089922990367L, "user8@mail.com", "user8", "user8_22", new DateTime(2014, 10, 31) },
			new object[]{ "https://pictures.example/user9.jpg", "user 9", 103, 10152256098517619L, "user9@mail.com", "user9", "user9_22", new DateTime(2014, 10, 31) },
			new object[]{ "https://pictures.example/user10.jpg", "user 10", 75, 1383359913543L, "user10@mail.com", "user10", "user10_22", new DateTime(2014, 10, 31) },
			new object[]{ "https://pictures.example/user11.jpg", "user 11", 53, 1383359913543L, "user11@mail.com", "user11", "user11_22", new DateTime(2014, 10, 31) },
			new object[]{ "https://pictures.example/user12.jpg", "user 12", 44, 118503584896265L, "user12@mail.com", "user12", "user12_22", new DateTime(2014, 10, 31) },
			new object[]{ "https://pictures.example/user13.jpg", "user 13", 99, 100198956663817L, "user13@mail.com", "user13", "user13_22", new DateTime(2014, 10, 31) },
			new object[]{ "https://pictures.example/user14.jpg", "user 14", 65, 2999049914747L, "user14@mail.com", "user14", "user14_22", new DateTime(2014, 10, 31) },
			new object[]{ "https://pictures.example/user15.jpg", "user 15", 51, 3719723350236L, "user15@mail.com", "user15", "user15_22", new DateTime(2014, 10, 31) },
			new object[]{ "https://pictures.example/user16.jpg", "user 16", 51, 105914959553324L, "user16@mail.com", "user16", "user16_22", new DateTime(2014, 10, 31) },
			new object[]{ "https://pictures.example/user17.jpg", "user 17", 43, 10151627736434040L, "user17@mail.com", "user17", "user17_22", new DateTime(2014, 10, 31) },
			new object[]{ "https://pictures.example/user18.jpg", "user 18", 58, 100571706703153L, "user18@mail.com", "user18", "user18_22", new DateTime(2014, 10, 31) },
			new object[]{ "https://pictures.example/user19.jpg", "user 19", 62, 496841587048059L, "user19@mail.com", "user19", "user19_22", new DateTime(2014, 10, 31) },
			new object[]{ "https://pictures.example/user20.jpg", "user 20", 76, 474283612642379L, "user20@mail.com", "user20", "user20_22", new DateTime(2014, 10, 31) },

		};

		/// <summary>
		/// Same ids as column 3 of _testRanks, in the same order.
		/// </summary>
		long[] _testFriendsId = new long[]
			{
				212501825484548L,
				117282621789322L,
				106038152913847L,
				10201584453715617L,
				179715138734561L,
				172313719610889L,
				100481029982047L,
				104089922990367L,
				10152256098517619L,
				1383359913543L,
				1383359913543L,
				118503584896265L,
				100198956663817L,
				2999049914747L,
				3719723350236L,
				105914959553324L,
				10151627736434040L,
				100571706703153L,
				496841587048059L,
				474283612642379L
			};
		
		
		/// <summary>
		/// Refreshes name and country from the stored profile before the entry is inserted. A name
		/// starting with a digit gets a "User" prefix, so "42abc" becomes "User42abc"; an empty
		/// name is left as it is.
		/// </summary>
		public void SetDataToMyRank()
		{
			_myRank.Country = GetStorageCountry();
			_myRank.Name = GetStorageName();

			if(!String.IsNullOrEmpty(_myRank.Name) && char.IsDigit(GetStorageName()[0]))
			{
				_myRank.Name = "User" + GetStorageName();
			}

			_myRank.isMe = true;
		}

		/// <summary>
		/// Answers friend rank requests in one of three ways, always through the result queue: no
		/// ids, every id already cached, or a fetch of only the ids that are missing. start reaches
		/// only the fetch paths, where it is passed on to UpdateRanksCacheWithLocalMe.
		/// </summary>
		public void GetUserRanks(List<long> userFBIndexes, int start, int end, Action<List<UserRank>, ResponseCode> getItemsCallback)
		{
			try
			{
				lock(_friendsCache)
				{
					// With no ids there is no query; an empty list gets the player inserted at 0
					// when the player is not authenticated.
					if(!userFBIndexes.Any())
					{
						List<UserRank> list = new List<UserRank>();
						UpdateRanksCacheWithLocalMe(ref list, false, 0, false);
						AddToGetResults(list, ResponseCode.Success, getItemsCallback);
					}
					else if(_friendsCache.Any())
					{
						List<long> cacheFbIndexes = new List<long>();
						foreach(UserRank ur in _friendsCache)
							cacheFbIndexes.Add(ur.FacebookId);

						// The counts match only when every requested id is cached and the request
						// has no repeats, because Intersect yields each id once.
						var intersection = cacheFbIndexes.Intersect(userFBIndexes);
						if(intersection.Count() == userFBIndexes.Count)
						{
							// A copy is handed out so that later changes to the cache do not alter
							// lists already delivered.
							List<UserRank> list = _friendsCache.ToList();
							UpdateRanksCacheWithLocalMe(ref list, false, 0, false);
							AddToGetResults(list, ResponseCode.Success, getItemsCallback);

							return;
						}

						// Only the missing ids are queried. The continuation then returns the
						// whole cache, so the result can also hold cached friends that were not
						// asked for this time.
						var disjunkt = userFBIndexes.Except(intersection).ToList();
						InternalGetUserRanks(disjunkt, (list, code) =>
						                                    {
						                                        // Locked again because the continuation runs later,
						                                        // after the outer lock has been released.
						                                        lock(_friendsCache)
						                                        {
						                                            foreach(var ur in list)
						                                            {
						                                                // Checked against the snapshot of ids taken before
						                                                // the fetch, not against the live cache.
						                                                if(!cacheFbIndexes.Contains(ur.FacebookId))
						                                                {
						                                                    _friendsCache.Add(ur);
						                                                }
						                                            }
						                                            list = _friendsCache.ToList();
						                                        }
						                                        UpdateRanksCacheWithLocalMe(ref list, false, start, false);
						                                        AddToGetResults(list, ResponseCode.Success, getItemsCallback);
						                                    });
					}
					else
					{
						InternalGetUserRanks(userFBIndexes, (list, code) =>
						                                    {
						                                        lock(_friendsCache)
						                                        {
						                                            // An empty cache is replaced outright with the
						                                            // fetched rows.
						                                            _friendsCache.Clear();
						                                            _friendsCache.AddRange(list);
						                                        }
						                                        UpdateRanksCacheWithLocalMe(ref list, false, start, false);
						                                        AddToGetResults(list, ResponseCode.Success, getItemsCallback);
						                                    });
					}
				}
			}
			catch(Exception ex)
			{
				// On an exception the callback is never called, so the caller receives nothing.
				Debug.LogError("Error " + ex.Message);
			}
		}

		/// <summary>
		/// Fetches Parse users by facebook id with one OR query, sorts them by score and then by
		/// update time, both descending, and gives them consecutive ranks that start just below
		/// everyone who beats the top friend.
		/// </summary>
		void InternalGetUserRanks(IEnumerable<long> userFBIndexes, Action<List<UserRank>, ResponseCode> getItemsCallback)
		{
			try
			{
				
				ParseQuery<ParseUser> orQuery = null;
				List<UserRank> response = new List<UserRank>();
				
				foreach(var fbID in userFBIndexes)
				{
					var innerQuery = ParseUser.Query.WhereEqualTo("facebookId", fbID);
					// Chains one equality test per id, so N ids give N OR'ed conditions.
					orQuery = orQuery == null ? innerQuery : orQuery.Or(new [] { innerQuery });
				}
				
				orQuery.FindAsync().ContinueWith((t) => {
					if (t.IsFaulted)
					{
						// A failed find reports Fail with the empty list.
						getItemsCallback(response, ResponseCode.Fail);
						return;
					}
					
					IEnumerable<ParseUser> res = t.Result;
					
					
					Debug.Log("Got user ranks with count: " + res.ToList().Count);
					res.ToList().ForEach(parseUser => {
						
						response.Add(RetrieveUserRankData(parseUser));
					});
					
					response = response.OrderByDescending(r => r.Score).ThenByDescending(r => r.UpdatedTime.Ticks).ToList();
					
					
					// FirstOrDefault gives 0 when no user matched, so the count then covers every
					// user with a positive score.
					int topScore = response.Select(r => r.Score).FirstOrDefault();
					// Excludes records flagged fbLogged, the same filter the global and local
					// boards use, so the ranks line up with those boards.
					ParseUser.Query
						.WhereNotEqualTo("fbLogged", true)
						.WhereGreaterThan("score", topScore)
						.CountAsync().ContinueWith(t1 =>
					{
						if (t1.IsFaulted || t1.IsCanceled)
						{
							// the count operation failed or was cancelled.
							if (t1.IsFaulted)
								foreach (var e in t1.Exception.InnerExceptions)
								{
									Debug.LogError("Error: " + e.Message);
								}
							getItemsCallback(new List<UserRank>(), ResponseCode.Fail);
						}
						else
						{
							int countLess = t1.Result;
							for( int i = 0; i < response.Count; i++)
							{
								// Example: 12 users score above the top friend, so three friends
								// get ranks 13, 14 and 15, whatever their own scores are.
								response[i].Rank = countLess + i + 1;
							}
							response = response.OrderByDescending(r => r.Score).ThenByDescending(r => r.UpdatedTime.Ticks).ToList(); // if same score
							
							getItemsCallback(response, ResponseCode.Success);
						}
					});
				});
			}
			catch(Exception ex)
			{
				Debug.LogError("Error " + ex.Message);
			}
		}
		
		/// <summary>
		/// Centres the global board on the player. It counts users whose score is at least the
		/// stored score and whose record was updated after the player's record, then asks for 100
		/// rows on either side. Example: a count of 349 gives realOffset 350 and the range 250 to
		/// 450; its width of 200 equals kParseQuerySize, so no widening follows.
		/// </summary>
		public void GetGlobalUserRanks(Action<List<UserRank>, ResponseCode> getItemsCallback)
		{
			Debug.Log("<color=orange>GetGlobalUserRanks1</color>");
			try
			{
				
				var response = new List<UserRank>();
				
				ParseUser pUser = _parseUser;
				if(pUser == null)
				{
					// This failure calls the callback directly on the caller's thread, not through
					// the queue.
					getItemsCallback(response, ResponseCode.Fail);
					return;
				}
				
				
				int currentScore = GetStorageScore();
				var queryCount = ParseUser.Query
					.WhereGreaterThanOrEqualTo("score", currentScore)
					.WhereGreaterThan("updatedAt", pUser.UpdatedAt);
				
				queryCount.CountAsync().ContinueWith((t) =>
				                                     {
					if (t.IsFaulted || t.IsCanceled)
					{
						getItemsCallback(response, ResponseCode.Fail);
						return;
					}
					int realOffset = t.Result + 1;
					GetGlobalUserRanks(Math.Max(0, realOffset - 100), realOffset + 100, getItemsCallback);
				});
			}
			catch(Exception ex)
			{
				Debug.LogError("Error " + ex.Message);
			}
		}

		/// <summary>
		/// Serves [start, end) from the cached window when it covers the range and the window is
		/// short. Otherwise it widens the range, queries, replaces the cache, and slices the
		/// requested part back out. showMe asks for the player's entry to be forced in.
		/// </summary>
		public void GetGlobalUserRanks(int start, int end, Action<List<UserRank>, ResponseCode> getItemsCallback,
                                       bool showMe=false)
		{
			Debug.Log("<color=orange>GetGlobalUserRanks2</color> start: " + start);
			try
			{
				lock(_globalsCache)
				{
					if(_globalsCache.Any() && _globalsCacheSize > 0 && start >= _globalsCacheOffset && end <= _globalsCache.Count + _globalsCacheOffset)
					{
                        Debug.Log("going to update ranks cache with local me");
                        Debug.LogError("_globalsCacheOffset: " + _globalsCacheOffset + "   start: " + start + "  end: " + end);
						// Indexes are relative to the window. Example: offset 100, start 150, end
						// 170 gives Skip 50, Take 20.
						var list = _globalsCache.Skip(start - _globalsCacheOffset).Take(end - start).ToList();
						UpdateRanksCacheWithLocalMe(ref list, false, start, showMe);

                        AddToGetResults(list, ResponseCode.Success, getItemsCallback);

						return;
					}
					
					int newStart = start;
					int newEnd = end;
					
					int offset = (kParseQuerySize - (newEnd - newStart)) / 2;
					if(offset > 0)
					{
						newStart -= offset;
						if(newStart < 0)
							newStart = 0;
						newEnd += offset;
					}

					Debug.Log("new start: " + newStart + "  offset: " + offset);

					InternalGetGlobalUserRanks(newStart, newEnd, (list, code) =>
					                                             {
						lock(_globalsCache)
						{
							// The cache is replaced by the whole widened window, not merged with
							// the old one.
							_globalsCacheSize = list.Count == newEnd - newStart ? -1 : list.Count;
							_globalsCache.Clear();
							_globalsCache.AddRange(list);
							_globalsCacheOffset = newStart;
						}
						
						// forceLastInsert is true only for a short window, which lets a player
						// scoring below every row be appended after the last row.
						UpdateRanksCacheWithLocalMe(ref list, _globalsCacheSize > 0, newStart, showMe);

                        // Slices back to the requested range. Example: start 50 widened to
                        // newStart 0 gives Skip 50. If the player's entry was inserted earlier in
                        // the window, the slice shifts by one row.
                        AddToGetResults(list.Skip(start-newStart).Take(end-start).ToList(), ResponseCode.Success, getItemsCallback);
					}, showMe);
				}
			}
			catch(Exception ex)
			{
				Debug.LogError("Error " + ex.Message);
			}
		}

		/// <summary>
		/// Same centring as the global version; the ranged overload restricts rows to the stored
		/// country.
		/// </summary>
		public void GetLocalUserRanks(Action<List<UserRank>, ResponseCode> getItemsCallback)
		{
			try
			{

				var response = new List<UserRank>();
				
				ParseUser pUser = _parseUser;
				if(pUser == null)
				{
					getItemsCallback(response, ResponseCode.Fail);
					return;
				}
				
				
				int currentScore = GetStorageScore();
				var queryCount = ParseUser.Query
					.WhereGreaterThanOrEqualTo("score", currentScore)
					.WhereGreaterThan("updatedAt", pUser.UpdatedAt);
				
				
				
				queryCount.CountAsync().ContinueWith((t) =>
				                                     {
					if (t.IsFaulted || t.IsCanceled)
					{
						getItemsCallback(response, ResponseCode.Fail);
						return;
					}
					int realOffset = t.Result + 1;
					GetLocalUserRanks(Math.Max(0, realOffset - 100), realOffset + 100, getItemsCallback);

				});
			}
			catch(Exception ex)
			{
				Debug.LogError("Error " + ex.Message);
			}


		}

		/// <summary>
		/// Same caching and widening as the global overload, but the player is placed using start
		/// rather than newStart, and showMe is not passed to the query or to the placement step.
		/// </summary>
		public void GetLocalUserRanks(int start, int end, Action<List<UserRank>, ResponseCode> getItemsCallback, bool showMe=false)
		{
			try
			{
				lock(_localsCache)
				{

					if(_localsCache.Any() && _localsCacheSize > 0 && start >= _localsCacheOffset && end <= _localsCache.Count + _localsCacheOffset)
					{
						var list = _localsCache.Skip(start - _localsCacheOffset).Take(end - start).ToList();
						UpdateRanksCacheWithLocalMe(ref list, false, start, showMe);
						
						AddToGetResults(list, ResponseCode.Success, getItemsCallback);
						
						return;
					}
					
					int newStart = start;
					int newEnd = end;
					
					int offset = (kParseQuerySize - (newEnd - newStart)) / 2;
					if(offset > 0)
					{
						newStart -= offset;
						if(newStart < 0)
							newStart = 0;
						newEnd += offset;
					}
					
					
					InternalGetLocalUserRanks(newStart, newEnd, (list, code) =>
					                                             {
						lock(_localsCache)
						{
							_localsCacheSize = list.Count == newEnd - newStart ? -1 : list.Count;
							_localsCache.Clear();
							_localsCache.AddRange(list);
							_localsCacheOffset = newStart;
						}
						
						UpdateRanksCacheWithLocalMe(ref list, _localsCacheSize > 0, start, false);
						
						AddToGetResults(list.Skip(start-newStart).Take(end-start).ToList(), ResponseCode.Success, getItemsCallback);
					});
				}
			}
			catch(Exception ex)
			{
				Debug.LogError("Error " + ex.Message);
			}
		}
		
		public void ShowMe()
		{
			
			if(leaderBoard._tabToggler.State == LeaderBoardTabToggler.ToggleState.Friends)
			{
				
			}
			else if(leaderBoard._tabToggler.State == LeaderBoardTabToggler.ToggleState.Globals)
			{
			}
			
		}
		
		/// <summary>
		/// Chooses a position for the player's entry and inserts it only when there is no
		/// authenticated Parse user. ranks is passed by ref because sorting replaces the caller's
		/// list. Example with scores [90, 80, 70] and a tab maximum of 90: a player with 95 goes to
		/// 0; one with 75 goes to 2, the first row at or below 75; one with 60 goes to 3 only when
		/// forceLastInsert is set; one with exactly 70 matches no branch.
		/// </summary>
		void UpdateRanksCacheWithLocalMe(ref List<UserRank> ranks, bool forceLastInsert = false, int start = 0, bool showMe = false)
		{
			Debug.LogError("STARTING URCWLM with count: " + ranks.Count + "  and start: " + start);
			try
			{
				
				int userRate = -1;
				
				if(!ranks.Any())
				{
					Debug.Log("set _myRank at 0 #1");
					// An empty list puts the player at the top.
					userRate = 0;
				}
				else
				{
					// Before login _myRank.FacebookId is -1, so in practice this matches only
					// after ProcessParseUserLogin has set the real id.
					int meItemIndex = ranks.FindIndex(r => r.FacebookId == _myRank.FacebookId);
					if(meItemIndex >= 0 && FB.IsLoggedIn)
					{
						
						// When the player is already listed, the local score replaces the server
						// one and the list is re-sorted; no insert position is chosen.
						ranks[meItemIndex].Score = _myRank.Score;
						ranks = ranks.OrderByDescending(e => e.Score).ToList();
					
						Debug.Log("myRank.Score: " + _myRank.Score);
						
					}
					else
					{
						// Reads the first and last rows as the highest and lowest, which holds
						// because every source list is sorted by descending score.
						int firstScore = ranks.First().Score;
						int lastScore = ranks.Last().Score;
						
						// The tab shown in the UI decides which running maximum is updated and
						// tested.
						if(leaderBoard._tabToggler.State == LeaderBoardTabToggler.ToggleState.Friends)
						{
							_maxFriendsFirstScore = firstScore > _maxFriendsFirstScore ? firstScore : _maxFriendsFirstScore;
						}
						else if(leaderBoard._tabToggler.State == LeaderBoardTabToggler.ToggleState.Globals)
						{
							_maxGlobalsFirstScore = firstScore > _maxGlobalsFirstScore ? firstScore : _maxGlobalsFirstScore;
						}
						else
						{
							_maxLocalsFirstScore = firstScore > _maxLocalsFirstScore ? firstScore : _maxLocalsFirstScore;
						}
						
						Debug.Log("first score: "+firstScore+"  last score: "+lastScore+"  my rank score: "+_myRank.Score);
						if((leaderBoard._tabToggler.State == LeaderBoardTabToggler.ToggleState.Friends && _myRank.Score > _maxFriendsFirstScore) ||
		          			(leaderBoard._tabToggler.State == LeaderBoardTabToggler.ToggleState.Globals && _myRank.Score > _maxGlobalsFirstScore) ||
		          			(leaderBoard._tabToggler.State == LeaderBoardTabToggler.ToggleState.Locals && _myRank.Score > _maxLocalsFirstScore))
						{
							Debug.Log("set _myRank at 0  #2");
							userRate = 0;
						}
						else if(_myRank.Score <= firstScore && _myRank.Score > lastScore)
						{
							userRate = ranks.IndexOf(ranks.First(e => e.Score <= _myRank.Score));
							Debug.Log("set _myRank at" + userRate + " #3");
						}
						else if(_myRank.Score < lastScore && forceLastInsert)
						{
							userRate = ranks.Count;
						}
					}
				}
				
				if(showMe && userRate < 0)
				{
					// showMe with no position found places the player second.
					userRate = 1;
				}

				if(leaderBoard._tabToggler.State == LeaderBoardTabToggler.ToggleState.Friends && !FB.IsLoggedIn)
				{
				}
				
				Debug.Log("userRate: "+userRate+"  userrank: "+_myRank.Rank);

				if(userRate >= 0)
				{
					// A Facebook-linked, authenticated player already has a server row, so only
					// guests get the local entry inserted.
					if(_parseUser == null || (_parseUser != null && !_parseUser.IsAuthenticated))
					{
							Debug.Log("Adding _myRank at "+userRate+" position");
							SetDataToMyRank();
							ranks.Insert(userRate, _myRank);
					}
				}
			}
			catch(Exception ex)
			{
				Debug.LogError("Error " + ex.Message);
			}
		}

		/// <summary>
		/// Pages through all users by descending score, skipping those flagged fbLogged. The page
		/// is Skip(start) and Limit(end - start).
		/// </summary>
		void InternalGetGlobalUserRanks(int start, int end, Action<List<UserRank>, ResponseCode> getItemsCallback, bool showMe)
		{
			Debug.Log("start " + start+ "  end " + end + " showMe " + showMe);
			try
			{

					List<UserRank> response = new List<UserRank>();
				ParseQuery<ParseUser> query = null;
				// When the current Parse user is the temporary account, its own record is also
				// excluded.
				if (ParseUser.CurrentUser == null || ParseUser.CurrentUser.Username != App.Instance.CurrentUserProfile.TempUserLogin)
				{
					query = ParseUser.Query
				    	.OrderByDescending("score")
				    	.WhereNotEqualTo("fbLogged", true)
						
						.Skip(start)
						.Limit(end - start);
				}
				else
				{
					query = ParseUser.Query
						.OrderByDescending("score")
						.WhereNotEqualTo("fbLogged", true)
						.WhereNotEqualTo("objectId", ParseUser.CurrentUser.ObjectId)
						.Skip(start)
						.Limit(end - start);
				}
				
				
				query.FindAsync().ContinueWith((t) =>
				                               {
					if (t.IsFaulted)
					{
						Debug.Log("Faulted from query in IGGUR");
						// Only a fault is reported as Fail; otherwise every returned user becomes
						// a row, in server order.
						getItemsCallback(response, ResponseCode.Fail);
						return;
					}
					
					IEnumerable<ParseUser> res = t.Result;
					
					
					Debug.Log("res count: " + res.ToList().Count);
					var resList = res.ToList();
					resList.ForEach(parseUser =>
					                {
						response.Add(RetrieveUserRankData(parseUser));
					});
					
					Debug.Log("sending ranks into getItemsCallback()");
					
					getItemsCallback(response, ResponseCode.Success);
					
				});
				
			}
			catch(Exception ex)
			{
				Debug.LogError("Error " + ex.Message);
			}
		}


		/// <summary>
		/// Same paging as the global query, restricted to users whose country equals the stored
		/// profile country.
		/// </summary>
		void InternalGetLocalUserRanks(int start, int end, Action<List<UserRank>, ResponseCode> getItemsCallback)
		{
			Debug.Log("start " + start+ "  end " + end);
			try
			{
				
				List<UserRank> response = new List<UserRank>();
				ParseQuery<ParseUser> query = null;
				if (ParseUser.CurrentUser == null || ParseUser.CurrentUser.Username != App.Instance.CurrentUserProfile.TempUserLogin)
				{
					query = ParseUser.Query
						.OrderByDescending("score")
						.WhereNotEqualTo("fbLogged", true)
						.WhereEqualTo("country", GetStorageCountry())
						.Skip(start)
						.Limit(end - start);
				}
				else
				{
					query = ParseUser.Query
						.OrderByDescending("score")
						.WhereNotEqualTo("fbLogged", true)
						.WhereNotEqualTo("objectId", ParseUser.CurrentUser.ObjectId)
						.WhereEqualTo("country", GetStorageCountry())
						.Skip(start)
						.Limit(end - start);
				}
				
				
				query.FindAsync().ContinueWith((t) =>
				                               {
					if (t.IsFaulted)
					{
						Debug.Log("Faulted from query in IGGUR");
						getItemsCallback(response, ResponseCode.Fail);
						return;
					}
					
					IEnumerable<ParseUser> res = t.Result;
					
					
					Debug.Log("res count: " + res.ToList().Count);
					var resList = res.ToList();
					resList.ForEach(parseUser =>
					                {
						response.Add(RetrieveUserRankData(parseUser));
					});
					
					Debug.Log("sending ranks into getItemsCallback()");
					
					getItemsCallback(response, ResponseCode.Success);
					
				});
				
			}
			catch(Exception ex)
			{
				Debug.LogError("Error " + ex.Message);
			}
		}
		
		/// <summary>
		/// Builds a new ParseUser holding a copy of every entry the object lists in Keys.
		/// </summary>
		ParseUser PObj2PUser(ParseObject pObj)
		{
			var res = new ParseUser();
			foreach(var key in pObj.Keys)
			{
				res[key] = pObj[key];
			}
			
			return res;
		}
		
		/// <summary>
		/// The only place results join the queue; callbacks run later, when ProcessGetResults
		/// drains it on the coroutine.
		/// </summary>
		void AddToGetResults(List<UserRank> response, ResponseCode code, Action<List<UserRank>, ResponseCode> cb)
		{
			Debug.Log("got response in AddToGetResults");
			try {
			lock(_getResults)
			{
				_getResults.Add(new KeyValuePair<Action<List<UserRank>, ResponseCode>, KeyValuePair<List<UserRank>, ResponseCode>>(cb, 
				                                                                                                  new KeyValuePair<List<UserRank>, ResponseCode>(response, code)));
			}
			}
			catch(Exception ex)
			{
				Debug.LogError("Error " + ex.Message);
			}
		}
		
		/// <summary>
		/// Fields missing on the record keep UserRank defaults. Convert accepts whatever numeric
		/// type Parse returned. A record without UpdatedAt gets DateTime.MinValue, which sorts last
		/// among equal scores. On an exception the partly filled row is still returned.
		/// </summary>
		UserRank RetrieveUserRankData(ParseUser parseUser)
		{


			UserRank user = new UserRank();

			try
			{
				if (parseUser.ContainsKey("name"))
				{
					user.Name = parseUser["name"] as string;
				}
				if (parseUser.ContainsKey("score"))
				{
					user.Score = Convert.ToInt32(parseUser["score"]);
				}
				if (parseUser.ContainsKey("picture"))
				{
					user.Picture = parseUser["picture"] as string;
				}
				if (parseUser.ContainsKey("facebookId"))
				{
					user.FacebookId = Convert.ToInt64(parseUser["facebookId"]);
				}
				if (parseUser.ContainsKey("country"))
				{
					user.Country = parseUser["country"] as string;
				}
				user.UpdatedTime = parseUser.UpdatedAt.HasValue ? parseUser.UpdatedAt.Value : DateTime.MinValue;
			}
			catch(Exception ex)
			{
				Debug.LogError("Error " + ex.Message);
			}
			
			return user;
		}
		
		
		/// <summary>
		/// Ignores scores that are not above the pending one; with 120 pending, a score of 100 is
		/// dropped. Otherwise it records the score for local saving and runs a push attempt
		/// straight away, which the interval may still hold back.
		/// </summary>
		public void SendRankOf(Player player)
		{
			try {
			if(_rankToPush >= player.Score)
				return;


				_rankToPush = player.Score;
				_isLocalSave = true;

				ProcessPushingRank();
			}
			catch(Exception ex)
			{
				Debug.LogError("Error " + ex.Message);
			}
		}
		

		
		int GetStorageScore()
		{
			return App.Instance.CurrentUserProfile.MaxScore;
		}

		string GetStorageCountry()
		{	
			return App.Instance.CurrentUserProfile.Country;
		}

		
		string GetStorageName()
		{
			return App.Instance.CurrentUserProfile.Name;
		}

		string GetStorageTempUserLogin()
		{
			return App.Instance.CurrentUserProfile.TempUserLogin;
		}
		
		/// <summary>
		/// Also copies the score into _myRank so the inserted entry shows the new best.
		/// </summary>
		void SetStorageScore(int score)
		{
			Store.UserProfile profile = App.Instance.CurrentUserProfile;
			profile.MaxScore = score;
			
			_myRank.Score = profile.MaxScore;
		}
		
		
		/// <summary>
		/// Saves the pending score locally first, then pushes it to Parse at most once per interval
		/// while online and logged in. Example: stored 80, pending 120, server 100 gives stored
		/// 120, and then 120 is saved to Parse.
		/// </summary>
		void ProcessPushingRank(bool asyncPush = true)
		{
			try {
			if(_isLocalSave)
			{
				if(GetStorageScore() < _rankToPush)
					SetStorageScore(_rankToPush);
				
				_isLocalSave = false;
			}
			
			// The local save above runs even when the push is held back.
			if(DateTime.Now - _lastPushRankTime < kPushRankInterval)
				return;
			
			ParseUser pUser = _parseUser;
			if(pUser == null || !_isInternetAvailable)
				return;
			
			DateTime prevPushRankTime = _lastPushRankTime;
			// The time is taken before the save so that overlapping calls are held back; a failed
			// async save restores the old time, so the retry need not wait the full interval.
			_lastPushRankTime = DateTime.Now;
			
			// Reads the score held on the local ParseUser object, which reflects the last fetch or
			// the last value set.
			int prevPushScore = RetrieveUserRankData(pUser).Score;
			
			if(prevPushScore > _rankToPush)
			{
				// A higher server score is adopted and flagged so the next call writes it to the
				// stored profile.
				_rankToPush = prevPushScore;
				_isLocalSave = true;
			}
			else if(prevPushScore < _rankToPush)
			{
				pUser["score"] = _rankToPush;
				Task task = pUser.SaveAsync();
				if(asyncPush)
				{
					task.ContinueWith((t) => 
					                  {
						_lastPushRankTime = t.IsFaulted ? prevPushRankTime : DateTime.Now;
					});
				}
				else
				{
					// With asyncPush false this blocks until the save completes, and
					// _lastPushRankTime keeps the value taken before the save.
					task.Wait();
				}
			}
			}
			catch(Exception ex)
			{
				Debug.LogError("Error " + ex.Message);
			}
		}

		/// <summary>
		/// Runs once after each Parse login. It rebuilds _myRank from the Parse record, takes the
		/// facebook id from FacebookManager, raises FacebookMeLogin, reconciles scores and requests
		/// the Facebook profile.
		/// </summary>
		void ProcessParseUserLogin()
		{
			try {
			if(!_getMe)
				return;

			_getMe = false;
				

			ParseUser pUser = _parseUser;
			if(_parseUser == null)
				return;

			_myRank = RetrieveUserRankData(pUser);
			// long.Parse throws on a non-numeric id; the catch below logs it, and the remaining
			// steps are skipped.
			_myRank.FacebookId = long.Parse(fbInstance.UserId);

			if (FacebookMeLogin != null)
				FacebookMeLogin(this, EventArgs.Empty);

			int parseScore = _myRank.Score;
			int scoreFromStorage = GetStorageScore();
			// Example: Parse 100, stored 150 gives _myRank 150, and 150 waits to be pushed. Parse
			// 200, stored 150 gives 200 pending with a local save, so the profile becomes 200 on
			// the next tick.
			if(parseScore < scoreFromStorage)
			{
				_myRank.Score = scoreFromStorage;
				_rankToPush = scoreFromStorage;
			}
			else if(parseScore > scoreFromStorage)
			{
				_rankToPush = parseScore;
				_isLocalSave = true;
			}
			
			FacebookManager.Instance.GetMe(UpdateUserWithFacebookInfo, null);
			}catch(Exception ex)
			{
				Debug.LogError("Error " + ex.Message);
			}
		}


		/// <summary>
		/// Calls each queued callback on the coroutine while holding the lock, then empties the
		/// queue. An exception in one callback is logged and the rest still run.
		/// </summary>
		void ProcessGetResults()
		{
			try {
			lock(_getResults)
			{
				if (!_getResults.Any())
					return;


				foreach(var get in this._getResults)
				{
					try
					{
						Debug.LogError("ProcessGetResults key: " + get.Value.Key + "   value:" + get.Value.Value);
						get.Key(get.Value.Key, get.Value.Value);
					}
					catch(Exception)
					{
						Debug.LogError("Error in ProcessGetResults' foreach");
					}
				}

				_getResults.Clear();
			}
			}catch(Exception ex)
			{
				Debug.LogError("Error " + ex.Message);
			}
		}

		void Update()
		{
		}

		/// <summary>
		/// Every half second it pushes scores, finishes any pending login, and delivers queued
		/// results, in that order. Unity stops the loop when the component is disabled, and
		/// OnEnable starts a new one.
		/// </summary>
		IEnumerator UpdateRank()
		{
			Instance = this;
			while (true)
			{
				yield return new WaitForSeconds(0.5f);
				ProcessPushingRank(true);
				ProcessParseUserLogin();
				ProcessGetResults();
			}
		}
		
		void Awake()
		{
			

			_rankToPush = -1;
			_isLocalSave = false;

			Instance = this;
		}
		
		void OnEnable()
		{
			StartCoroutine (UpdateRank());
		}

		void Start ()
		{
			if(Misc.InternetChecker.Instance == null)
			{
				gameObject.AddComponent<Misc.InternetChecker>();
			}

			// The initial entry uses facebook id -1, a localised label, and the stored score and
			// country, so guests can be placed before any login.
			_myRank			 = new UserRank();
			_myRank.FacebookId = -1;
			_myRank.Name 	 = Language.Get("ranking_me");
			_myRank.Score 	 = GetStorageScore();
			_myRank.Country  = GetStorageCountry();
			
			Misc.InternetChecker internetChecker = Misc.InternetChecker.Instance;
			_isInternetAvailable = internetChecker.IsInternetAvailable;
			internetChecker.ConnectionStatusChanged += 
				() => 
				{
					_isInternetAvailable = internetChecker.IsInternetAvailable;
				};

			
			
			fbInstance = FacebookManager.Instance;

			// Each Facebook login or logout starts a new Parse login pass.
			fbInstance.LoginStateChanged += (sender, args) => {
					StartCoroutine(LogInParseWithFB());
			};
		}

		/// <summary>
		/// Keeps the Parse session in step with Facebook. When logged in, a temporary account that
		/// is current is re-logged and flagged fbLogged, which removes it from every board query.
		/// The player then logs in through Facebook, gets country, score and temp login copied onto
		/// the record, and _getMe is set. When logged out, _parseUser is cleared and the temporary
		/// account is logged in with fbLogged false.
		/// </summary>
		IEnumerator LogInParseWithFB()
		{

			if(fbInstance.IsLoggedIn)
			{
				Debug.Log("#2 Current user name: " + (ParseUser.CurrentUser != null && ParseUser.CurrentUser.ContainsKey("name") ? ParseUser.CurrentUser["name"] : null));
				if (ParseUser.CurrentUser != null && ParseUser.CurrentUser.Username == App.Instance.CurrentUserProfile.TempUserLogin)
				{
					var taskTPU = ParseUser.LogInAsync(App.Instance.CurrentUserProfile.TempUserLogin, App.Instance.CurrentUserProfile.TempUserPassword);
					while (!taskTPU.IsCompleted) yield return null;
					
					ParseUser.CurrentUser["fbLogged"] = true;
					var taskCU = ParseUser.CurrentUser.SaveAsync();
					while (!taskCU.IsCompleted) yield return null;
					
					if (taskCU.IsCanceled || taskCU.IsFaulted)
					{
						foreach (var e in taskCU.Exception.InnerExceptions)
						{
							Debug.LogError("Error: " + e.Message);
						}
					}
					else
					{
						Debug.Log("saved");
					}
				}
				

				var task = ParseFacebookUtils.LogInAsync(fbInstance.UserId, fbInstance.AccessToken, DateTime.Now);
				while (!task.IsCompleted) yield return null;
				
				if (task.IsFaulted)
				{
					// When the Facebook login fails, the temporary account is logged in again and
					// unflagged so it shows on the boards again.
					var taskTPU = ParseUser.LogInAsync(App.Instance.CurrentUserProfile.TempUserLogin, App.Instance.CurrentUserProfile.TempUserPassword);
					while (!taskTPU.IsCompleted) yield return null;
					
					ParseUser.CurrentUser["fbLogged"] = false;
					var taskCU = ParseUser.CurrentUser.SaveAsync();
					while (!taskCU.IsCompleted) yield return null;
					
					if (taskCU.IsCanceled || taskCU.IsFaulted)
					{
						foreach (var e in taskCU.Exception.InnerExceptions)
						{
							Debug.LogError("Error: " + e.Message);
						}
					}
					else
					{
						Debug.Log("saved");
					}
				}

				
				_parseUser = task.Result;
				
				_parseUser["country"] = GetStorageCountry();
				
				_parseUser["score"] = GetStorageScore();


				_parseUser["tempUserLogin"] = GetStorageTempUserLogin();
				
				// The save is not awaited; _getMe is set straight away so the coroutine picks up
				// the login.
				_parseUser.SaveAsync();
				
				
				
				_getMe = true;
			}
			else
			{

				
				_parseUser = null;
				
				var taskTPU = ParseUser.LogInAsync(App.Instance.CurrentUserProfile.TempUserLogin, App.Instance.CurrentUserProfile.TempUserPassword);
				while (!taskTPU.IsCompleted) yield return null;
				
				ParseUser.CurrentUser["fbLogged"] = false;
				var taskCU = ParseUser.CurrentUser.SaveAsync();
				while (!taskCU.IsCompleted) yield return null;
				
				if (taskCU.IsCanceled || taskCU.IsFaulted)
				{
					foreach (var e in taskCU.Exception.InnerExceptions)
					{
						Debug.LogError("Error: " + e.Message);
					}
				}
				else
				{
					Debug.Log("saved");
				}
			}
		}

		
		
		/// <summary>
		/// Copies name, picture and facebook id from the Facebook profile only where they differ,
		/// and saves only when a field actually changed.
		/// </summary>
		void UpdateUserWithFacebookInfo(FacebookUser user)
		{

			ParseUser pUser = _parseUser;
			if(pUser == null)
				return;
			
			if(!pUser.ContainsKey("name") || pUser["name"] as string != user.Name)
			{
				pUser["name"] = user.Name;
			}
			
			if(!pUser.ContainsKey("picture") || pUser["picture"] as string != user.Picture)
			{
				pUser["picture"] = user.Picture;
			}
			
			if(!pUser.ContainsKey("facebookId") || (long)pUser["facebookId"] != user.FacebookId)
			{
				pUser["facebookId"] = user.FacebookId;
			}
			
			if(pUser.IsDirty)
			{
				pUser.SaveAsync();
			}
		}

		/// <summary>
		/// Waits five seconds, then signs up the accounts.
		/// </summary>
		IEnumerator DeferParseTest()
		{
			yield return new WaitForSeconds (5f);
			CreateTestUsers ();
		}

		/// <summary>
		/// Signs up one account for each _testRanks row, then 100 more numbered on from the row
		/// count (20 to 119), each with a random score from 20 to 99 because the integer
		/// Random.Range excludes its upper bound. No sign-up is awaited.
		/// </summary>
		void CreateTestUsers()
		{
			foreach (object[] testRank in _testRanks)
			{
				string username = (string)testRank[5];
				string password = (string)testRank[6];
				string email = (string)testRank[4];
				var user = new ParseUser
				{
					Username = username,
					Password = password,
					Email = email // sets the email attribute, not required
				};
				
				user["name"] = testRank[1];
				user["picture"] = testRank[0];
				user["facebookId"] = testRank[3];
				user["score"] = testRank[2];
				
				user.SignUpAsync();
			}
			int countOfTestUsers = _testRanks.Count();
			for (int i = 0; i < 100; i++)
			{
				string username = String.Format("user{0}", countOfTestUsers + i);
				string password = String.Format("user{0}_22", countOfTestUsers + i);
				string email = String.Format("user{0}@mail.com", countOfTestUsers + i);
				var user = new ParseUser
				{
					Username = username,
					Password = password,
					Email = email // sets the email attribute, not required
				};
				
				user["name"] = String.Format("user {0}", countOfTestUsers + i);
				user["picture"] = String.Empty;
				user["facebookId"] = 0;
				user["score"] = UnityEngine.Random.Range(20, 100);
				user.SignUpAsync();
			}
		}


	}
}
