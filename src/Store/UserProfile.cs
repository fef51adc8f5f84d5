/*
 * Defines the data stored in the player profile, most of it with XmlSerializer names. The
 * achievements record keeps completed achievements without duplicates and reports each new one
 * through a static handler. Bonus settings hold an ordered list of bonus levels that are handed
 * out one at a time. Per-battle statistics count taps, tap durations, coins and bonuses against
 * the battle scene timer. UserProfile gathers these pieces and raises a static Changed handler
 * when one of its flags, its temp user id or its max score is set. Inspector helper types for
 * sound events follow at the end.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Store
{
	/// <summary>
	/// Records which achievements are complete and which one was completed most recently.
	/// </summary>
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute("Achievments")]
	public class Achievments
	{	
		public class AchievementEventArgs : EventArgs
		{
			public AchievmentTypes Type;

			public AchievementEventArgs( AchievmentTypes type )
			{
				Type = type;
			}
		}

		/// <summary>
		/// A static field, not an event, so one handler list serves every Achievments instance and
		/// any code can assign or invoke it.
		/// </summary>
		public static EventHandler<AchievementEventArgs> AchievmentCompleted;

		/// <summary>
		/// Saved XML stores the XmlEnum strings, not the member names, so changing a string stops
		/// older saves from loading that value.
		/// </summary>
		public enum AchievmentTypes
		{
			[System.Xml.Serialization.XmlEnum("play5Sessions")] Play5Sessions,
			[System.Xml.Serialization.XmlEnum("play25Sessions")]Play25Sessions,
			[System.Xml.Serialization.XmlEnum("play55Sessions")]Play55Sessions,
			[System.Xml.Serialization.XmlEnum("play255Sessions")]Play255Sessions,

			[System.Xml.Serialization.XmlEnum("collect44Coins")]Collect44Coins,
			[System.Xml.Serialization.XmlEnum("collect244Coins")]Collect244Coins,
			[System.Xml.Serialization.XmlEnum("collect444Coins")]Collect444Coins,
			[System.Xml.Serialization.XmlEnum("collect777Coins")]Collect777Coins,
			[System.Xml.Serialization.XmlEnum("collect888Coins")]Collect888Coins,

			[System.Xml.Serialization.XmlEnum("getLevel1")]GetLevel1,
			[System.Xml.Serialization.XmlEnum("getLevel2")]GetLevel2,
			[System.Xml.Serialization.XmlEnum("getLevel3")]GetLevel3,
			[System.Xml.Serialization.XmlEnum("getLevel4")]GetLevel4,
			[System.Xml.Serialization.XmlEnum("getLevel5")]GetLevel5,

			[System.Xml.Serialization.XmlEnum("oneTapHold5")]OneTapHold5,
			[System.Xml.Serialization.XmlEnum("twoTapHold9")]TwoTapHold9,
			[System.Xml.Serialization.XmlEnum("threeTapHold11")]ThreeTapHold11,
			[System.Xml.Serialization.XmlEnum("getLevel5Collect5Ice")]GetLevel5Collect5Ice,
			[System.Xml.Serialization.XmlEnum("getLevel5Collect10Stop")]GetLevel5Collect10Stop,
			[System.Xml.Serialization.XmlEnum("getLevel5CollectX2")]GetLevel5CollectX2,
		}

		[System.Xml.Serialization.XmlArray("CompleteAchievments")]
		public List<AchievmentTypes>  CompleteAchievments;

		/// <summary>
		/// Until an achievement is completed, this holds the enum default, Play5Sessions.
		/// </summary>
		[System.Xml.Serialization.XmlElement("LastAchievment")]
		public	AchievmentTypes LastAchievment;

		public  Achievments()
		{
			CompleteAchievments = new List<AchievmentTypes>();
		}

		/// <summary>
		/// Duplicates are ignored, and Contains scans the list. LastAchievment and the list are
		/// updated before the handler runs, so handlers see the new state.
		/// </summary>
		public  void Complete(AchievmentTypes achievment)
		{
			if( CompleteAchievments.Contains(achievment)==false )
			{
				Analytics.WriteLog(achievment.ToString());

				LastAchievment = achievment;
				CompleteAchievments.Add(achievment); 

				if( AchievmentCompleted!=null ) {  AchievmentCompleted(this, new AchievementEventArgs(achievment)); }
			}
		}
	}
	 
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute("AppSettings")]
	public class AppSettings
	{
		[System.Xml.Serialization.XmlAttribute("musicVolume")]	private float _musicVolume;
		[System.Xml.Serialization.XmlAttribute("soundsVolume")]	private float _soundsVolume;

		/// <summary>
		/// Both volumes start at 1.0; the setters store any value without clamping.
		/// </summary>
		public AppSettings()
		{
			MusicVolume = 1.0f;
			SoundsVolume = 1.0f;
		}

		public float MusicVolume
		{
			get { return _musicVolume; }
			set { _musicVolume = value; }
		}

		public float SoundsVolume
		{
			get { return _soundsVolume; }
			set { _soundsVolume = value; }
		}
	}


	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute("BonusSettings")]
	public class BonusSettings
	{
		/// <summary>
		/// List order sets the order in which PullLevel hands out levels.
		/// </summary>
		[System.Xml.Serialization.XmlArray("Levels")]
		protected List<BonusLevel> Levels = new List<BonusLevel>();

		[System.Xml.Serialization.XmlAttribute("bonusDropInterval")]
		public float BonusDropInterval;

		/// <summary>
		/// Cursor into Levels that starts at 0 for each new instance; nothing shown moves it back.
		/// </summary>
		[System.NonSerialized]	private int _levelIndex = 0;

		[System.Serializable]
		[System.Xml.Serialization.XmlTypeAttribute("BonusLevel")]
		public class BonusLevel
		{
			[System.Xml.Serialization.XmlAttribute("duration")]
			public float Duration;
			[System.Xml.Serialization.XmlAttribute("type")]
			public BonusTypes Type;
			[System.Xml.Serialization.XmlAttribute("scoreCost")]
			public int ScoreCost;
		}

		public enum BonusTypes
		{

			[System.Xml.Serialization.XmlEnumAttribute("freezeBonus")]
			Freeze,
			[System.Xml.Serialization.XmlEnumAttribute("scoreX2Bonus")]
			ScoreMultiplier,
			[System.Xml.Serialization.XmlEnumAttribute("stopTimeBonus")]
			StopTime,
			[System.Xml.Serialization.XmlEnumAttribute("randomBonus")]
			Random,
			[System.Xml.Serialization.XmlEnumAttribute("undefined")]
			None
		}

		public BonusSettings()
		{
			// Defaults: drop interval 10; four levels, each lasting 5: StopTime costs 50, Freeze
			// 50, ScoreMultiplier 150 and Random 250.
			BonusDropInterval  = 10.0f;

			BonusLevel level = new BonusLevel();
			level.Duration = 5.0f;
			level.Type = BonusTypes.StopTime;
			level.ScoreCost = 50;
			Levels.Add( level );

			level = new BonusLevel();
			level.Duration = 5.0f;
			level.Type = BonusTypes.Freeze;
			level.ScoreCost = 50;
			Levels.Add( level );

			level = new BonusLevel();
			level.Duration = 5.0f;
			level.Type = BonusTypes.ScoreMultiplier;
			level.ScoreCost = 150;
			Levels.Add( level );

			level = new BonusLevel();
			level.Duration = 5.0f;
			level.Type = BonusTypes.Random;
			level.ScoreCost = 250;
			Levels.Add( level );

		}

		/// <summary>
		/// Returns the level at the cursor and advances it. With the four defaults, calls one to
		/// four return StopTime, Freeze, ScoreMultiplier and Random. The fifth finds Count 4 not
		/// greater than index 4 and returns null without advancing, so every later call also
		/// returns null.
		/// </summary>
		public BonusLevel PullLevel()
		{
			return Levels.Count > _levelIndex ? Levels[ _levelIndex++ ] : null;
		}
	}
}

namespace Store.Statistics
{
	/// <summary>
	/// Per-battle counters that live only in memory and carry no XML attributes.
	/// </summary>
	public class BattleStatistic
	{
		private int _coins;
		public int Coins { get { return _coins; } set{ _coins = value; } }
		readonly List<BonusSettings.BonusTypes> _bonusesCollected;

		public List<BonusSettings.BonusTypes> BonusesCollected { get { return _bonusesCollected; } }
		
		public int TapCount { get; private set; }

		private float _tapTime;

		public List<float> TapsDuration { get; private set; }		
		
		private Core.Timer _timer;

		/// <summary>
		/// Pairs each press with one release, so that only a release following a press records a
		/// duration.
		/// </summary>
		private bool _isTapped = false;

		public BattleStatistic()
		{
			_bonusesCollected = new List<BonusSettings.BonusTypes>();
			TapsDuration = new List<float>();
			_timer = Game.AppGame.Timer;
		}

		public void GetBonus(BonusSettings.BonusTypes type)
		{
			_bonusesCollected.Add( type );
		}

		/// <summary>
		/// True marks a press: it counts the tap and stores the battle timer time. False marks a
		/// release: it appends the elapsed time only if a press is pending. Example: press at 3.0,
		/// release at 4.5, giving 1.5. A second press before a release overwrites the start time,
		/// and a release without a press is ignored.
		/// </summary>
		public void Tap( bool tap = true )
		{
			if( tap )
			{
				_isTapped = true;
				TapCount++;
				_tapTime = Game.AppGame.BattleSceneInstance.Timer.Time;
			}
			else
				if( _isTapped)
				{
					_isTapped = false;
					float newDuration = Game.AppGame.BattleSceneInstance.Timer.Time - _tapTime; 
					TapsDuration.Add( newDuration );
				}
		}

		/// <summary>
		/// _isTapped and _tapTime are not reset, so a press still pending before Reset still
		/// records its duration on release.
		/// </summary>
		public void Reset()
		{
			Coins = 0;

			TapCount = 0;
			TapsDuration.Clear();
			_bonusesCollected.Clear();
		}
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute("GameStatistic")]
	public class GameStatistic
	{
		[System.Xml.Serialization.XmlAttribute("sessionsCount")]
		private int _sessionsCount;

		public int SessionsCount
		{
			get{ return _sessionsCount; }
			set{ _sessionsCount = value; }
		}
	}
}

namespace Store
{
	/// <summary>
	/// The saved player profile. A new profile always has non-null Achievments and GameStatistic
	/// objects.
	/// </summary>
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute("UserProfile")]
	public class UserProfile
	{
		[System.Xml.Serialization.XmlAttribute("prevScore")]
		public int PrevScore;
		[System.Xml.Serialization.XmlAttribute("countOfStarts")]
		public int CountOfStarts;

		/// <summary>
		/// The serializer writes this public field directly and the MaxScore property is XmlIgnore,
		/// so loading a profile sets neither PrevScore nor raises Changed.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("maxScore")]	public int _maxScore;

		[System.Xml.Serialization.XmlElement("Country")]	public string Country;
		[System.Xml.Serialization.XmlElement("Name")]		public string Name;
		[System.Xml.Serialization.XmlElement("TempUserLogin")]public string TempUserLogin;
		[System.Xml.Serialization.XmlElement("TempUserPassword")]public string TempUserPassword;

		[System.Xml.Serialization.XmlElement("Achievments")]public Achievments Achievments;

		[System.Xml.Serialization.XmlElement("GameStatistic")]
		public Store.Statistics.GameStatistic GameStatistic;

		[System.Xml.Serialization.XmlAttribute("isRateUs")]public bool _isRateUs;
		[System.Xml.Serialization.XmlAttribute("tempUserId")]private string _tempUserID;
		[System.Xml.Serialization.XmlAttribute("isAdRemoved")]public bool _isAdRemoved;
		[System.Xml.Serialization.XmlAttribute("isTutorialShown")]public bool _isTutorialShown;
		[System.Xml.Serialization.XmlAttribute("isAchieveShown")]public bool _isAchieveShown;
		/// <summary>
		/// Static and shared by all profiles; the sender argument tells handlers which profile
		/// changed.
		/// </summary>
		public static EventHandler Changed;

		public UserProfile()
		{
			Achievments = new Achievments();
			GameStatistic = new Store.Statistics.GameStatistic();
		}

		[System.Xml.Serialization.XmlIgnore]
		public int MaxScore
		{
			get { return _maxScore; }
			// Always copies the old value into PrevScore and raises Changed, even when the value
			// is the same. Example: 120 set to 150 gives PrevScore 120; setting 150 again gives
			// PrevScore 150. The setter does not compare scores, so callers decide what counts as
			// a new maximum.
			set
			{ 
				PrevScore = _maxScore;
				_maxScore = value;
				OnChanged();
			}
		}

		public bool IsRateUs
		{
			get { return _isRateUs; }
			set
			{
				// Changed fires only on a real change, and the analytics entry is written only
				// when the value turns true.
				if (_isRateUs != value)
				{

                    if (value)
                    {
                        Analytics.WriteLog("Rate us was completed");
                    }

                    _isRateUs = value;

					OnChanged();
				}
			}
		}

		public string TempUserID
		{
			get { return _tempUserID; }
			set
			{
				// Strings compare by value, so assigning an equal string raises nothing.
				if (_tempUserID != value)
				{
					_tempUserID = value;
					OnChanged();
				}
			}
		}

		public bool IsAdRemoved
		{
			get { return _isAdRemoved; }
			set
			{
				// Same pattern as IsRateUs: notify only on a real change, and log only when the
				// value turns true.
				if (_isAdRemoved != value)
				{

                    if (value)
                    {
                        Analytics.WriteLog("Ad was removed");
                    }
                    

					_isAdRemoved = value;


					OnChanged();
				}
			}
		}

		public bool IsTutorialShown
		{
			get { return _isTutorialShown; }
			set
			{
				if (_isTutorialShown != value)
				{
					_isTutorialShown = value;

					OnChanged();
				}
			}
		}

		public bool IsAchieveShown
		{
			get { return _isAchieveShown; }
			set
			{
				if (_isAchieveShown != value)
				{
					_isAchieveShown = value;

					OnChanged();
				}
			}
		}

		private void OnChanged()
		{
            Debug.Log("Trying to call OnChanged");
			// Invoking a null delegate throws, so subscribers are checked first.
			if (Changed != null)
            {
                Debug.Log("Changed is null");
                Changed( this, EventArgs.Empty );
            }
				
		}
	}
}

/// <summary>
/// Pairs an event name with a sound name, serializable so Unity can show and save it in the
/// inspector.
/// </summary>
[System.Serializable]
public class SoundEventInfo
{
	public string eventName; // событие для звука
	public string sound; // выбор звука
}

/// <summary>
/// A Unity PropertyAttribute that stores the Type passed to its constructor and exposes it
/// read-only through EnumType.
/// </summary>
public class SoundEventInfoCustomTypeAttribute : PropertyAttribute
{
	private System.Type enumType;

	public SoundEventInfoCustomTypeAttribute( System.Type enumType )
	{
		this.enumType = enumType;
	}

	public System.Type EnumType
	{
		get{ return enumType; }
	}
}
/// <summary>
/// A marker attribute with no members; only its presence on a field carries meaning.
/// </summary>
public class AudioToolkitSoundNameAttribute : PropertyAttribute
{
}
