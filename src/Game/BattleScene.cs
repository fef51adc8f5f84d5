/*
 * Runs one battle session. The constructor builds the entity and attack-wave managers, the player
 * and hero, two coins and three bonus entities, and caches the spawn-zone bounds, then leaves the
 * scene paused. Pressing on the tap zone unpauses the scene and speeds up the timer, and releasing
 * slows it almost to a stop. While unpaused, Update advances waves and entities, runs the bonus
 * cycle and checks achievements each frame. Collecting coins raises the score, which drives the
 * bonus levels. A hero collision with an enemy fails the battle, stops it and saves the session
 * statistics.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
using UI.Views;
using Game.Abilities;
using Game.AI.AttackWaves;
using Game.Entities;
using Game.UI;
using Store.Statistics;
using AchievmentTypes = Store.Achievments.AchievmentTypes;
using Store;


namespace Game
{

	/// <summary>
	/// Holds all battle state; the bonus fields are shared between UpdateBonus and
	/// OnBonusCollisionEnter, which hand the active bonus back and forth.
	/// </summary>
	public class BattleScene
	{
		// --------------------------------------
		// Enums
		// --------------------------------------
		public enum Status
		{
			/// <summary>
			/// Only Failed is assigned in this class, from OnHeroEntityCollisionEnter.
			/// </summary>
			InProcess,
			Failed,
			Complete
		}

		// --------------------------------------
		// Events
		// --------------------------------------
		public Action<Status> StatusChanged;
		/// <summary>
		/// Raised by the IsPaused setter with the new value, and only when the value actually
		/// changes.
		/// </summary>
		public Action<bool> Paused;

		// --------------------------------------
		// Variables
		// --------------------------------------
		private GameObject root;
		private readonly Player _player;

		//objects
		private BattleSceneSettings settings;
		private EntityManager entityManager;
		private AttackWaveManager attackWaveManager;
		/// <summary>
		/// While true, Update returns at once, so waves, entities, bonuses and achievement checks
		/// all stand still.
		/// </summary>
		private bool _isPaused;
		private Timer timer;

		private Status status;
		private BattleScreenView battleScreenView;
		/// <summary>
		/// Filled once in the constructor and used as the pool of areas for every random placement
		/// of coins and bonuses.
		/// </summary>
		private Bounds[] _spawnZonesBounds;
		
		//Бонус монетки
		private Store.BonusSettings _bonusSettings = new Store.BonusSettings();
		
		//Рассчет очков игрока
		private CoinAbility coin;
		/// <summary>
		/// Second coin, kept inactive except while the score-multiplier bonus is running.
		/// </summary>
		private CoinAbility coin2;
		/// <summary>
		/// Every use of both counter sounds is null-checked first.
		/// </summary>
		private AudioObject coinCounterDown;
		private AudioObject coinCounterDown2;
		private Entity heroEntity;
		/// <summary>
		/// True from a press that lands on the tap zone until the release; drag input moves the
		/// hero only while it is set.
		/// </summary>
		private bool _wasFirstTapOnHeroEntity;
		private GameBonusUI _bonusUI;
		/// <summary>
		/// Current level from the bonus settings; it sets the score needed to level up, the bonus
		/// type and its duration.
		/// </summary>
		private Store.BonusSettings.BonusLevel _currentBonusLevel;
		/// <summary>
		/// Which of the three bonus entities is in play; null means none is chosen yet.
		/// </summary>
		private Entity _currentActivatedBonus;
		/// <summary>
		/// None means UpdateBonus must roll a new bonus type on its next non-boost pass.
		/// </summary>
		private Store.BonusSettings.BonusTypes _nextBonus;
		/// <summary>
		/// Start of the wait before the next bonus is shown on the field.
		/// </summary>
		private float _prevBonusDeactivationTime;
		/// <summary>
		/// True while a collected bonus effect is running; false while a bonus waits to be shown or
		/// picked up.
		/// </summary>
		private bool _isCurrentBonusBoost;
		/// <summary>
		/// The same duration limits both how long an uncollected bonus stays on the field and how
		/// long a collected effect lasts.
		/// </summary>
		private float _bonusDuration;
		private float _bonusStartTime;
		private Entity _freezeBonusEnity;
		private Entity _scoreMultiplerEntity;
		private Entity _speedSlowEntity;

		/// <summary>
		/// Found once at construction; their markers are hidden on each wave spawn and their
		/// animations stopped in StopBattle.
		/// </summary>
		private SpawnPosition[] _enemySpawnPositions;
		// --------------------------------------
		// Properties
		// --------------------------------------
		public Player Player
		{
			get
			{
				return _player;
			}
		}

		public BattleStatistic BattleStatistic { get; private set; }

		public EntityManager EntityManager
		{
			get
			{
				return entityManager;
			}
		}

		public BattleSceneSettings Settings
		{
			get
			{
				return settings;
			}
		}

		public Timer Timer
		{
			get
			{
				return timer;
			}
		}

		public BattleScreenView BattleScreenView
		{
			get
			{
				return battleScreenView;
			}
		}

		/// <summary>
		/// The setter raises StatusChanged even when the new value equals the old one.
		/// </summary>
		public Status BattleStatus
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
				if(StatusChanged != null)
				{
					StatusChanged(status);
				}
			}
		}

		/// <summary>
		/// Pausing also pauses both coin counter sounds and the timer before listeners are told.
		/// </summary>
		public bool IsPaused
		{
			get
			{
				return _isPaused;
			}
			set
			{
				if(_isPaused != value)
				{
					_isPaused = value;
					if(value)
					{
						if(coinCounterDown != null)
							coinCounterDown.Pause();
						if(coinCounterDown2 != null)
							coinCounterDown2.Pause();
					}
					else
					{
						if(coinCounterDown != null && coinCounterDown.IsPaused(true))
							coinCounterDown.Pause();
						if(coinCounterDown2 != null && coinCounterDown2.IsPaused(true))
							coinCounterDown2.Pause();
					}
					timer.Paused = value;
					if(Paused != null)
					{
						Paused(value);
					}
				}
			}
		}
		// --------------------------------------
		// Main flow
		// --------------------------------------
		public BattleScene(GameObject root, Timer timer)
		{
			// store references
			this.root = root;
			// The order below matters: settings are needed for the managers, and the hero must
			// exist before BonusesInit, which places bonuses away from the hero's position.
			this.timer = timer;
			
			BattleStatistic = new BattleStatistic();

			// get objects
			settings = this.root.GetComponentInChildren<BattleSceneSettings>();
			entityManager = new EntityManager(settings.EntitiesRoot.gameObject);
			attackWaveManager = new AttackWaveManager(timer, entityManager);
			// The cast throws InvalidCastException if the app's views controller is not a
			// GameScreenViewsController.
			battleScreenView = ((GameScreenViewsController)App.Instance.ViewsController).BattleScreenView;

			// create player
			_player = new Player(settings.PlayerPrefab, entityManager);

			// register for events
			UICamera.onDrag += OnSceneDrag;
			// Both input handlers are unsubscribed in StopBattle.
			UICamera.onPress += OnSceneTap;
			attackWaveManager.onPrepareSpawnWave += OnPrepareSpawnAttackWave;
			attackWaveManager.onCurrentAttackWaveChanged += OnSpawnAttackWave;
			
			_spawnZonesBounds = new Bounds[settings.spawnZones.Length];
			for (int i = 0; i < settings.spawnZones.Length; i++)
			{
				// Collider bounds read as empty while the object is inactive, so each zone is
				// switched on just long enough to read its bounds.
				settings.spawnZones[i].gameObject.SetActive(true);
				_spawnZonesBounds[i] = settings.spawnZones[i].bounds;
				settings.spawnZones[i].gameObject.SetActive(false);
			}
			
			// Subscribing to the hero's collisions is what lets an enemy contact end the battle.
			heroEntity = _player.CreateHeroEntity(settings.heroStartPosition.position);
			heroEntity.CollisionEnter2D += OnHeroEntityCollisionEnter;

			//Создаем монетку
			coin = entityManager.CreateEntity(settings.coinPrefab, Player.Types.Neutral, settings.coinStartPosition.position).GetAbility<CoinAbility>();
			coin.Owner.CollisionEnter2D += OnCoinCollisionEnter;
			coin.onEndLifeTime += OnCoinEndLifeTime;
			// Respawning in place starts the coin's life cycle at its prefab start position.
			coin.Respawn(coin.Owner.Position);
			
			//Создаем монетку 2
			coin2 = entityManager.CreateEntity(settings.coinPrefab, Player.Types.Neutral, settings.coinStartPosition.position).GetAbility<CoinAbility>();
			coin2.Owner.CollisionEnter2D += OnCoinCollisionEnter;
			coin2.onEndLifeTime += OnCoinEndLifeTime;
			coin2.Respawn(coin2.Owner.Position);
			// The second coin is set up like the first but hidden until a score-multiplier bonus
			// shows it.
			coin2.gameObject.SetActive(false);
			
			
			// init bonuses
			BonusesInit();
			// FindObjectsOfType returns only active objects, so spawn positions inactive at this
			// point are not collected.
			_enemySpawnPositions = UnityEngine.Object.FindObjectsOfType<SpawnPosition>();

			// set default state
			IsPaused = true;
			attackWaveManager.Paused = true;

			settings.PauseFade.gameObject.SetActive(false);
		}

		/// <summary>
		/// Pulls the first bonus level and hooks the score listener that drives levels.
		/// </summary>
		private void BonusesInit()
		{
			//get bonus UI
			_bonusUI = settings.GameBonusUI;
			_bonusUI.Progress = 0;
			//get bonus settings
			_currentBonusLevel = _bonusSettings.PullLevel();
			_bonusDuration = _currentBonusLevel.Duration;
			// Starting the wait now means the first bonus appears only after BonusDropInterval has
			// passed.
			_prevBonusDeactivationTime = timer.Time;
			_isCurrentBonusBoost = false;
			_nextBonus = Store.BonusSettings.BonusTypes.None;
			
			//Создаем рассчет очков для уровней
			int prevPlayerScore = _player.Score;
			int bonusScoreAcc = 0;
			// With ScoreCost 10, scores going 0→7 give acc 7 and progress 0.7; 7→12 gives acc 12,
			// which levels up and resets acc to 0, so the extra 2 points are dropped.
			_player.ScoreChanged += playerScore => {
				bonusScoreAcc += playerScore - prevPlayerScore;
				_bonusUI.Progress = (float)bonusScoreAcc/_currentBonusLevel.ScoreCost;
				if(bonusScoreAcc >= _currentBonusLevel.ScoreCost)
				{
					_player.Level++;
					_bonusUI.Progress = 0;
					bonusScoreAcc = 0;
					_nextBonus = Store.BonusSettings.BonusTypes.None;
					// When the settings have no further level, the last level is kept.
					_currentBonusLevel = _bonusSettings.PullLevel() ?? _currentBonusLevel;
					_bonusDuration = _currentBonusLevel.Duration;
				}
				
				// Coins counts every score gain, whatever level or bonus is active.
				BattleStatistic.Coins += playerScore - prevPlayerScore;
				
				prevPlayerScore = playerScore;
			};
			
			_bonusUI.CurrentBonus = _currentBonusLevel != null ? _currentBonusLevel.Type : Store.BonusSettings.BonusTypes.None;

			// Each bonus entity is created in a zone that does not contain the hero, then hidden
			// until UpdateBonus shows it.
			_speedSlowEntity = EntityManager.CreateEntity(settings.speedSlowEntityPrefab, Player.Types.Neutral,
				GetRandomSpawnZonePos(-1,heroEntity.Position));
			_speedSlowEntity.gameObject.SetActive(false);
			_speedSlowEntity.CollisionEnter2D += OnBonusCollisionEnter;
			
			_freezeBonusEnity = EntityManager.CreateEntity(settings.freezeBonusPrefab, Player.Types.Neutral,
				GetRandomSpawnZonePos(-1,heroEntity.Position));
			_freezeBonusEnity.gameObject.SetActive(false);
			_freezeBonusEnity.CollisionEnter2D += OnBonusCollisionEnter;
			
			_scoreMultiplerEntity = EntityManager.CreateEntity(settings.scoreMultplierPrefab, Player.Types.Neutral,
				GetRandomSpawnZonePos(-1,heroEntity.Position));
			_scoreMultiplerEntity.gameObject.SetActive(false);
			_scoreMultiplerEntity.CollisionEnter2D += OnBonusCollisionEnter;
		}

		public void Destroy()
		{
			battleScreenView.SetVisible(false);
			battleScreenView = null;
			_player.Destroy();
			attackWaveManager.Destroy();
			entityManager.Destroy();
			root = null;
			entityManager = null;
			settings = null;
		}


		/// <summary>
		/// Skipped entirely while paused.
		/// </summary>
		public void Update()
		{
			if(_isPaused)
			{
				return;
			}

			attackWaveManager.Update();
			entityManager.Update();
			UpdateBonus();
			AchievmentCheck();
		}
		
		/// <summary>
		/// Runs a two-phase cycle: while a boost is active it applies or expires the effect;
		/// otherwise it rolls a bonus, shows it after the drop interval and hides it again if it is
		/// not picked up within _bonusDuration.
		/// </summary>
		private void UpdateBonus()
		{
			if(_isCurrentBonusBoost)
			{
				// если истекло время бонуса
				if(timer.Time > _bonusStartTime + _bonusDuration)
				{
					// When a slowing effect expires, every Assaulter with a MoveAbility gets its
					// full speed back.
					if(_currentActivatedBonus == _speedSlowEntity || _currentActivatedBonus == _freezeBonusEnity)
						foreach (var entity in EntityManager.GetEntities())
						{
							if(entity.PlayerType != Game.Player.Types.Assaulter) continue;
							MoveAbility moveAbility = entity.GetAbility<MoveAbility>();
							if(moveAbility != null)
								moveAbility.speed = moveAbility.maxSpeed;
						}
					
					// When the multiplier expires, the second coin and its counter sound are
					// turned off.
					if(_currentActivatedBonus == _scoreMultiplerEntity)
					{
						coin2.gameObject.SetActive(false);
						if(coinCounterDown2 != null)
							coinCounterDown2.Stop();
					}
					
					_currentActivatedBonus = null;
					_isCurrentBonusBoost = false;
					_prevBonusDeactivationTime = timer.Time;
				}
				else
				{
					if(_currentActivatedBonus == _speedSlowEntity || _currentActivatedBonus == _freezeBonusEnity)
					{
						// The stop-time entity sets speed to 0, the slow entity to half; with
						// maxSpeed 4 the slow bonus gives 2.
						float speedCoef = _currentActivatedBonus == _freezeBonusEnity ? 0f : 0.5f;
						foreach (var entity in EntityManager.GetEntities())
						{
							if(entity.PlayerType != Game.Player.Types.Assaulter) continue;
							MoveAbility moveAbility = entity.GetAbility<MoveAbility>();
							if(moveAbility != null)
								moveAbility.speed = moveAbility.maxSpeed * speedCoef;
						}
					}

					if(_currentActivatedBonus == _scoreMultiplerEntity)
					{
						// Second coin placed in a zone holding neither the hero nor either coin.
						if(!coin2.gameObject.activeSelf)
						{
							List<Vector3> excluded = new List<Vector3>();
							excluded.Add(heroEntity.Position);
							excluded.Add(coin.transform.position);
							excluded.Add(coin2.transform.position);
							coin2.Respawn(GetRandomSpawnZonePos(-1, heroEntity.Position, excluded));
							coin2.gameObject.SetActive(true);
						}
					}
					
				}
			}
			else
			{
				//если не установлен и не выпал бонус дальше разыгрываем его
				if(_nextBonus == Store.BonusSettings.BonusTypes.None)
				{
					_nextBonus = _currentBonusLevel.Type;
					if(_currentBonusLevel.Type == Store.BonusSettings.BonusTypes.Random)
					{
						// Random.Range with ints excludes the upper bound, so this yields 0, 1 or
						// 2.
						switch(UnityEngine.Random.Range(0, 3))
						{
						case 0:
							_nextBonus = Store.BonusSettings.BonusTypes.Freeze;
							break;
						case 1:
							_nextBonus = Store.BonusSettings.BonusTypes.ScoreMultiplier;
							break;
						case 2:
							_nextBonus = Store.BonusSettings.BonusTypes.StopTime;
							break;
						}
					}
					_bonusUI.CurrentBonus = _nextBonus;

					// A chosen bonus that was hidden (expired or collected) is dropped so a new
					// one is picked below.
					if(_currentActivatedBonus != null && !_currentActivatedBonus.gameObject.activeSelf)	
						_currentActivatedBonus = null;
				}

				if(_currentActivatedBonus == null)
				{
					switch(_nextBonus)
					{
					// The Freeze type maps to the half-speed entity and StopTime to the zero-speed
					// entity.
					case Store.BonusSettings.BonusTypes.Freeze:
						_currentActivatedBonus = _speedSlowEntity;
						break;
					case Store.BonusSettings.BonusTypes.ScoreMultiplier:
						_currentActivatedBonus = _scoreMultiplerEntity;
						break;
					case Store.BonusSettings.BonusTypes.StopTime:
						_currentActivatedBonus = _freezeBonusEnity;
						break;
					}
				}
				// check that bonus takes place
				if(_currentActivatedBonus.gameObject.activeSelf)
				{
					//if bonus dissapear
					if(timer.Time > _bonusStartTime + _bonusDuration)
					{
						
						_currentActivatedBonus.gameObject.SetActive(false);
						_currentActivatedBonus = null;
						_prevBonusDeactivationTime = timer.Time;
					}
				} else {
					//comapre 
					if(timer.Time - _prevBonusDeactivationTime >= _bonusSettings.BonusDropInterval)
					{
						_bonusStartTime = timer.Time;
						_currentActivatedBonus.Position = GetRandomSpawnZonePos(-1, heroEntity.Position);
						_currentActivatedBonus.ShowEntity();	
						// Resetting to None makes the next non-boost pass roll a fresh type and
						// update the UI.
						_nextBonus = Store.BonusSettings.BonusTypes.None;
					}
				}
			}
			
		}

		/// <summary>
		/// Called every unpaused frame and at session end, so Complete is called again on each
		/// frame while a condition holds.
		/// </summary>
		private void AchievmentCheck()
		{
			UserProfile currentUserProfile = App.Instance.CurrentUserProfile;
			GameStatistic gs = currentUserProfile.GameStatistic;
			if(gs.SessionsCount >= 5)
			{
				currentUserProfile.Achievments.Complete(AchievmentTypes.Play5Sessions);
			}
			if(gs.SessionsCount >= 25)
			{
				currentUserProfile.Achievments.Complete(AchievmentTypes.Play25Sessions);
			}
			if(gs.SessionsCount >= 255)
			{
				currentUserProfile.Achievments.Complete(AchievmentTypes.Play255Sessions);
			}
			// Level achievements match the exact current level only.
			switch(_player.Level)
			{
			case 1:
				currentUserProfile.Achievments.Complete(AchievmentTypes.GetLevel1);
				break;
			case 2:
				currentUserProfile.Achievments.Complete(AchievmentTypes.GetLevel2);
				break;
			case 3:
				currentUserProfile.Achievments.Complete(AchievmentTypes.GetLevel3);
				break;
			case 4:
				currentUserProfile.Achievments.Complete(AchievmentTypes.GetLevel4);
				break;
			case 5:
				currentUserProfile.Achievments.Complete(AchievmentTypes.GetLevel5);
				break;
			}
			
			int tapsCount5 = 0;
			int tapsCount9 = 0;
			int tapsCount11 = 0;
			// Counts recorded tap holds reaching each threshold; one hold of 12 counts toward all
			// three.
			foreach(var time in BattleStatistic.TapsDuration)
			{
				if(time >= 5)
					tapsCount5++;
				if(time >= 9)
					tapsCount9++;
				if(time >= 11)
					tapsCount11++;
			}
			if(tapsCount5 > 0)
				currentUserProfile.Achievments.Complete(AchievmentTypes.OneTapHold5);
			// More than one means at least two holds.
			if(tapsCount9 > 1)
				currentUserProfile.Achievments.Complete(AchievmentTypes.TwoTapHold9);
			if(tapsCount11 > 2)
				currentUserProfile.Achievments.Complete(AchievmentTypes.ThreeTapHold11);
			
			if(BattleStatistic.Coins >= 44)
				currentUserProfile.Achievments.Complete(AchievmentTypes.Collect44Coins);
			if(BattleStatistic.Coins >= 244)
				currentUserProfile.Achievments.Complete(AchievmentTypes.Collect244Coins);
			if(BattleStatistic.Coins >= 444)
				currentUserProfile.Achievments.Complete(AchievmentTypes.Collect444Coins);
			if(BattleStatistic.Coins >= 777)
				currentUserProfile.Achievments.Complete(AchievmentTypes.Collect777Coins);
			if(BattleStatistic.Coins >= 888)
				currentUserProfile.Achievments.Complete(AchievmentTypes.Collect888Coins);
			
			
			// Counts of each collected bonus type this battle.
			int bonusOnStopCount = BattleStatistic.BonusesCollected.FindAll(b => b == Store.BonusSettings.BonusTypes.StopTime).Count;
			if(bonusOnStopCount >= 10)
				currentUserProfile.Achievments.Complete(AchievmentTypes.GetLevel5Collect10Stop);
			int bonusOnFreezeCount = BattleStatistic.BonusesCollected.FindAll(b => b == Store.BonusSettings.BonusTypes.Freeze).Count;
			if(bonusOnFreezeCount >= 10)
				currentUserProfile.Achievments.Complete(AchievmentTypes.GetLevel5Collect5Ice);
			int bonusOnScoreMultCount = BattleStatistic.BonusesCollected.FindAll(b => b == Store.BonusSettings.BonusTypes.ScoreMultiplier).Count;
			if(bonusOnScoreMultCount >= 10)
				currentUserProfile.Achievments.Complete(AchievmentTypes.GetLevel5CollectX2);
			
		}

		/// <summary>
		/// Increments the session count before checking achievements, so the session-count
		/// achievements include the battle just ended, then saves the profile.
		/// </summary>
		private void UpdateStatistic()
		{
			UserProfile currentUserProfile = App.Instance.CurrentUserProfile;
			GameStatistic gs = currentUserProfile.GameStatistic;
			gs.SessionsCount++;
			
			AchievmentCheck();
			App.Instance.SaveUserProfile();
		}

		// --------------------------------------
		// Events handlers
		// --------------------------------------
		private void OnSceneDrag(GameObject go, Vector2 delta)
		{
			// 3D raycast up to 1000 units; the hero moves only if a hit is the tap zone.
			Ray rayFromFinger = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
			RaycastHit[] raycastHits = Physics.RaycastAll(rayFromFinger, 1000);
			
			if(!_wasFirstTapOnHeroEntity || raycastHits.Length==0) return;

			for(int i=0;i<raycastHits.Length;i++)
			{
				RaycastHit raycastHit = raycastHits[i];
				if(raycastHit.collider.transform == settings.playerTapZone.transform)
				{
					UICamera viewCamera = UICamera.FindCameraForLayer(settings.playerTapZone.gameObject.layer);
					if(viewCamera != null)
					{
						//разница дельты экранное перемещение на экране
						Vector2 headPointPos = UICamera.currentTouch.pos;
						// Tail is where the finger was before this drag step.
						Vector2 tailPointPos = UICamera.currentTouch.pos - delta;

						//перемещение по тачпаду в мировую координайту
						Vector3 headWorldPoint = viewCamera.camera.ScreenToWorldPoint(headPointPos);
						Vector3 tailWorldPoint = viewCamera.camera.ScreenToWorldPoint(tailPointPos);
						
						//перемещение по тачупаду в локальную координату
						Vector3 deltaLocalPoint = headWorldPoint - tailWorldPoint;
						//перемещения src героя в local
						Vector3 desiredLocationHero = _player.HeroEntity.Position + deltaLocalPoint;
						// A 2D ray from the hero along the move direction finds obstacles; hits
						// without an Entity (walls) stop the move.
						RaycastHit2D[] hits = Physics2D.RaycastAll(_player.HeroEntity.Position, deltaLocalPoint.normalized);
						foreach(RaycastHit2D hit in hits)
						{
							float distance = Vector3.Distance(desiredLocationHero, _player.HeroEntity.Position);
							if(hit.transform.GetComponent<Entity>()==null)
								if(hit.fraction < distance + _player.HeroEntity.Radius)
								{
								// The hero is placed one radius back from the obstacle, along the
								// move direction, so it does not overlap it.
								desiredLocationHero = hit.point - (Vector2)(deltaLocalPoint.normalized) * _player.HeroEntity.Radius;
								break;
								}

						}
						_player.HeroEntity.Position = desiredLocationHero;
					}
				}
			}
		}

		/// <summary>
		/// A release after a valid press slows the timer almost to a stop and shows the fade; a new
		/// press must hit exactly one collider, the tap zone.
		/// </summary>
		private void OnSceneTap(GameObject go, bool press)
		{
			if(!press)
			{
				if(_wasFirstTapOnHeroEntity)
				{
					_wasFirstTapOnHeroEntity = false;
					BattleStatistic.Tap(false);
					settings.PauseFade.gameObject.SetActive(true);
					// The timer keeps a tiny scale instead of stopping, and IsPaused stays false.
					timer.Scale = 0.0001f;
					if(coinCounterDown != null)
						coinCounterDown.Pause();
					if(coinCounterDown2 != null)
						coinCounterDown2.Pause();
				}
				return;
			}
			if(_wasFirstTapOnHeroEntity)
			{
				return;
			}

			Ray rayFromFinger = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
			RaycastHit[] raycastHits = Physics.RaycastAll(rayFromFinger, 1000);
			if(raycastHits.Length != 1) return;
			for(int i=0;i<raycastHits.Length;i++)
			{
				RaycastHit raycastHit = raycastHits[i];
				if(raycastHit.collider.transform == settings.playerTapZone.transform)
				{
					UICamera viewCamera = UICamera.FindCameraForLayer(settings.playerTapZone.gameObject.layer);
					if(viewCamera != null)
					{
						settings.PauseFade.gameObject.SetActive(false);
						// A press restores play at a faster than normal timer scale.
						timer.Scale = 1.35f;
						if(coinCounterDown != null)
						{
							if(coinCounterDown.IsPaused(true))
								coinCounterDown.Play();
						}
						if(coinCounterDown2 != null)
						{
							if(coinCounterDown2.IsPaused(true))
								coinCounterDown2.Play();
						}

						if(App.Instance.IsTestMode)
						{
							//хардкод простого перемещения героя, для тестов
							Vector2 headPointPos = UICamera.currentTouch.pos;
							Vector3 worldPos = viewCamera.camera.ScreenToWorldPoint(headPointPos);
							// In test mode the hero jumps to the tap point, 0.2 units higher,
							// keeping its z.
							_player.HeroEntity.transform.position = new Vector3(worldPos.x, worldPos.y + 0.2f, _player.HeroEntity.transform.position.z);
						}

						_player.HeroEntity.GetAbility<HeroAbility>().ShowIllum();
						BattleStatistic.Tap(true);
						_wasFirstTapOnHeroEntity = true;
						// The first valid press unpauses the scene.
						IsPaused = false;
					}
				}
			}
		}
		
		/// <summary>
		/// With prefferedZoneNumber -1 it filters zones: with 3 zones and the hero in zone 1, it
		/// picks from zones 0 and 2; any other number indexes the unfiltered array and ignores
		/// exclusions. The result always has z 0.
		/// </summary>
		private Vector3 GetRandomSpawnZonePos(int prefferedZoneNumber, Vector3 excludeZonePos, List<Vector3> excluded = null)
		{
			Bounds[] bounds = null;
			if(prefferedZoneNumber != -1)
			{
				bounds = _spawnZonesBounds;
			}
			else
			{
				List<Bounds> prefferedBonds = new List<Bounds>();
				for(int i = 0; i < _spawnZonesBounds.Length; i++)
				{
					// With an excluded list, a zone is kept if none of the listed points lies in
					// it. Without the list, only zones that do not contain excludeZonePos are
					// kept.
					if(excluded != null)
					{
						Bounds curBounds = _spawnZonesBounds[i];
						if(excluded.TrueForAll(point => !curBounds.Contains(point)))
						{
							prefferedBonds.Add(curBounds);
						}
					} else if(!_spawnZonesBounds[i].Contains(excludeZonePos))
					{
						prefferedBonds.Add(_spawnZonesBounds[i]);
					}
				}

				bounds = prefferedBonds.ToArray();
			}
			

			int zoneNumber = prefferedZoneNumber != -1 ? prefferedZoneNumber : UnityEngine.Random.Range(0, bounds.Length);
			float posX = UnityEngine.Random.Range(bounds[zoneNumber].min.x, bounds[zoneNumber].max.x);
			float posY = UnityEngine.Random.Range(bounds[zoneNumber].min.y, bounds[zoneNumber].max.y);
			return new Vector3(posX, posY, 0);
		}
		
		/// <summary>
		/// Contacts with non-entities are ignored; any enemy of the hero fails the battle.
		/// </summary>
		private void OnHeroEntityCollisionEnter(Collision2D collision)
		{
			Entity ent = collision.transform.GetComponent<Entity>();
			if(ent == null)
			{
				// assault collides with wall
				return;
			}
			// players collide
			if(Player.GetRelationship(ent.PlayerType, _player.HeroEntity.PlayerType) == Player.Relationships.Enemy)
			{
				// collision between player entities which are enemies
				BattleStatus = Status.Failed;
				// The status is set first so StatusChanged listeners see Failed before cleanup and
				// saving.
				StopBattle();
			    UpdateStatistic();
			}
		}

		/// <summary>
		/// Deletes all entities, stops sounds, pauses, closes the current tap record, detaches
		/// input and stops the spawn-marker animations.
		/// </summary>
		public void StopBattle()
		{
			foreach (var entity in entityManager.GetEntities())
			{
				entity.Delete();
			}
			if(coinCounterDown != null)
			{
				coinCounterDown.Stop();
			}
			if(coinCounterDown2 != null)
			{
				coinCounterDown2.Stop();
			}
			IsPaused = true;
			BattleStatistic.Tap(false);
			UICamera.onDrag -= OnSceneDrag;
			UICamera.onPress -= OnSceneTap;
			for (int i = 0; i < _enemySpawnPositions.Length; i++)
			{
				_enemySpawnPositions[i].formPos.animation.Stop();
			}
		}
		
		/// <summary>
		/// Shared by all three bonus entities; a hero contact with a BonusAbility hides the bonus
		/// and starts its boost at the current time.
		/// </summary>
		private void OnBonusCollisionEnter(Collision2D collision)
		{
			Entity ent = collision.transform.GetComponent<Entity>();
			if(ent != null && ent == _player.HeroEntity)
			{
				foreach(ContactPoint2D contactPoint in collision.contacts)
				{
					BonusAbility bonusAbility = contactPoint.otherCollider.GetComponent<BonusAbility>();
					if(bonusAbility == null) continue;
					_currentActivatedBonus.gameObject.SetActive(false);
					_isCurrentBonusBoost = true;
					_bonusStartTime = timer.Time;
					if(_currentActivatedBonus == _speedSlowEntity)
					{
						AudioController.Play("speed_slow_boost");
						// Statistics record the type, so the slow entity counts as Freeze and the
						// stop entity as StopTime.
						BattleStatistic.GetBonus(BonusSettings.BonusTypes.Freeze);
					}
					else if(_currentActivatedBonus == _freezeBonusEnity)
					{
						AudioController.Play("speed_slow_boost");
						BattleStatistic.GetBonus(BonusSettings.BonusTypes.StopTime);
					}
					else if(_currentActivatedBonus == _scoreMultiplerEntity)
					{
						AudioController.Play("speed_slow_boost");
						BattleStatistic.GetBonus(BonusSettings.BonusTypes.ScoreMultiplier);
					}

				}
			}
		}
		
		/// <summary>
		/// The local coin here is the one touched, which shadows the field; this.coin refers to the
		/// first coin.
		/// </summary>
		private void OnCoinCollisionEnter(Collision2D collision)
		{
			Entity ent = collision.transform.GetComponent<Entity>();
			if(ent != null && ent == _player.HeroEntity)
			{
				
				foreach (var item in collision.contacts)
				{
					CoinAbility coin = item.otherCollider.GetComponent<CoinAbility>();
					if(coin == null) continue;
					
					//If first takeasping of coin
					if(Player.Score == 0)
					{
						// A score of 0 marks the first coin of the battle, which releases the
						// attack waves.
						attackWaveManager.Paused = false;
					}
					
					AudioController.Play("catch_coin");
					//bonus score
					int scorePoints = (int)coin.CurrentLife;
					
					// While the second coin is active, the respawn avoids zones holding the hero
					// or either coin.
					if(this.coin2.gameObject.activeSelf)
					{
						List<Vector3> excluded = new List<Vector3>();
						excluded.Add(heroEntity.Position);
						excluded.Add(this.coin.transform.position);
						excluded.Add(this.coin2.transform.position);
						coin.Respawn(GetRandomSpawnZonePos(-1, heroEntity.Position, excluded));
					}
					else
					{
						coin.Respawn(GetRandomSpawnZonePos(-1, heroEntity.Position));	
					}
					
					ResetCounterDownCoinSound(coin);
					// Adding the score last fires ScoreChanged, which updates bonus progress and
					// level.
					Player.Score += scorePoints;
				}
			}
		}

		/// <summary>
		/// A coin whose life runs out respawns away from the hero, with no score.
		/// </summary>
		private void OnCoinEndLifeTime(Game.Abilities.CoinAbility _coin)
		{
			_coin.Respawn(GetRandomSpawnZonePos(-1, heroEntity.Position));
			ResetCounterDownCoinSound(_coin);
		}
		
		/// <summary>
		/// Any coin other than the first is treated as the second when choosing which sound to
		/// stop.
		/// </summary>
		private void ResetCounterDownCoinSound(CoinAbility _coin)
		{
			if(_coin == coin)
			{
				if(coinCounterDown != null)
					coinCounterDown.Stop();
			}
			else
			{
				if(coinCounterDown2 != null)
					coinCounterDown2.Stop();
			}
		}

		//set position is showing
		private void OnPrepareSpawnAttackWave(int waveNumber)
		{
			// Shows the markers of the upcoming wave's spawn positions.
			SpawnPosition[] spawnPositions =  attackWaveManager.GetSpawnPositions(waveNumber);
			for(int i=0; i<spawnPositions.Length; i++)
			{
				spawnPositions[i].formPos.gameObject.SetActive(true);
			}
		}
		
		private void OnSpawnAttackWave(int waveNumber)
		{
			for(int i=0;i<_enemySpawnPositions.Length;i++)
			{
				// Every marker is hidden when a wave spawns, not only the ones shown for it.
				_enemySpawnPositions[i].formPos.gameObject.SetActive(false);
			}
		}
	}
}
