/*
 * Runs one play session of a dungeon scene: Start picks a setup path from Mode, then builds the
 * object pools that the spawn helpers draw from. In Normal mode, setupStage loads the stage
 * assets, setupUniqueMap plans the special rooms for each floor, and reflesh builds each floor: it
 * reseeds the random generators from floor seeds, creates a new stage and player, and resets the
 * per-floor flags. Update runs as a state machine over the flags that other code sets (cleared,
 * game over, exit, shop), and it also drives interaction and periodic saves. Pause turns off
 * Behaviours and remembers them, and resume turns back on only those same ones. Player stats live
 * in the static parameter object, so they survive when reflesh recreates the player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

using Random = UnityEngine.Random;

namespace app.manager
{
	// *** ゲーム全体に関することをココで ***
	public class GameManager : Singleton<GameManager>
	{
		/// <summary>
		/// Chooses which start routine Start runs and which per-mode rules apply, such as pet
		/// spawning, playtime counting and periodic saving.
		/// </summary>
		public enum GameMode
		{
			Normal,
			BossBattle,
			Debug,
			Base,
			Arena,
			Tutorial,
			Farm
		}

		[SerializeField]
		public GameMode Mode;

		[SerializeField]
		private GameObject StagePrefab;

		[SerializeField]
		private Player PlayerPrefab;

		[SerializeField]
		public GameObject TreasureBoxPrefab;

		[SerializeField]
		private AStarController CustomAStar;

		[SerializeField]
		private StageGenerator CustomGenerator;

		[SerializeField]
		private GameCamera Camera;




		[SerializeField]
		private NumberControl DamageNumber;

		[SerializeField]
		private SpriteAnimation HitEffect;

		[SerializeField]
		private SpriteShadow Shadow;

		[SerializeField]
		private GameObject Key;

		[SerializeField]
		private BulletWarning Warning;

		[SerializeField]
		private bullet.BulletStraight Arrow;

		/// <summary>
		/// Parent transform for every pooled object handed out by request, and it is also searched
		/// when pausing.
		/// </summary>
		[SerializeField]
		private Transform ObjectPoolParent;

		[SerializeField]
		private PooledObject DieEffect;

		[SerializeField]
		private PooledObject Lighting;

		[SerializeField]
		private GameObject EliteStar;

		[SerializeField]
		public StageColor StageColor;

		[SerializeField]
		private ItemBar ItemBarI;

		[SerializeField]
		private Coin Coin;

		[SerializeField]
		private DropWeapon Weapon;

		[SerializeField]
		private DropPortion Portion;

		[SerializeField]
		private DropHeal Heal;

		[SerializeField]
		private DropOrb Orb;

		[SerializeField]
		private TreasureBox TBox;

		/// <summary>
		/// When set, this is the parent for spawned drops and the pool store (temp). Boss, arena
		/// and tutorial modes use it as the stage object.
		/// </summary>
		[SerializeField]
		private Transform TempParent;

		[SerializeField]
		private PetIcon PetIcon;

		//pause
		public bool isPaused { get; set; }

		//結果用
		public bool isBossDefeated { get; set; }

		public bool isCleared { get; set; }

		public BulletEraser bulletEraser { get; set; }

		/// <summary>
		/// Behaviours that requestPause turned off, kept so that resume turns back on only what was
		/// enabled before.
		/// </summary>
		private Behaviour[] pauseCharacters { get; set; }

		private Behaviour[] pausePlayers { get; set; }

		private Behaviour[] pausePools { get; set; }

		/// <summary>
		/// Collects every enabled Behaviour under the stage, the player and the pool parent, then
		/// turns them all off. Grid and tilemap collider components are left running. Needs stage,
		/// player and objectPoolParent to exist.
		/// </summary>
		public void requestPause()
		{
			// A second call while paused would collect only components that are already off, and
			// this would overwrite the lists so that resume would turn nothing back on.
			if (isPaused) return;

			GameObject parent = Singleton<GameManager>.Instance.stage;
			pauseCharacters = Array.FindAll(parent.transform.GetComponentsInChildren<Behaviour>(),
				obj => obj.enabled && !(obj is Grid) && !(obj is CompositeCollider2D) && !(obj is TilemapCollider2D));

			foreach (Behaviour behaviour in pauseCharacters)
			{
				behaviour.enabled = false;
			}


			Player player = GameManager.player;
			// Only components that are enabled now are recorded, so a component that was already
			// off stays off after resume.
			pausePlayers = Array.FindAll(player.transform.GetComponentsInChildren<Behaviour>(), obj => obj.enabled);
			foreach (Behaviour behaviour in pausePlayers)
			{
				behaviour.enabled = false;
			}

			Transform pools = objectPoolParent;
			pausePools = Array.FindAll(pools.GetComponentsInChildren<Behaviour>(), obj => obj.enabled);
			foreach (Behaviour behaviour in pausePools)
			{
				behaviour.enabled = false;
			}

			gameCamera.enabled = false;

			Singleton<GameManager>.Instance.isPaused = true;
		}

		/// <summary>
		/// Turns back on exactly the Behaviours recorded by requestPause. Components destroyed
		/// during the pause compare equal to null in Unity, so they are skipped.
		/// </summary>
		public void resume()
		{
			if (!isPaused) return;

			if (pauseCharacters != null)
			{
				foreach (Behaviour behaviour in pauseCharacters)
				{
					if (behaviour == null) continue;
					behaviour.enabled = true;
				}
			}

			if (pausePlayers != null)
			{
				foreach (Behaviour behaviour in pausePlayers)
				{
					if (behaviour == null) continue;
					behaviour.enabled = true;
				}
			}

			if (pausePools != null)
			{
				foreach (Behaviour behaviour in pausePools)
				{
					if (behaviour == null) continue;
					behaviour.enabled = true;
				}
			}

			gameCamera.enabled = true;

			Singleton<GameManager>.Instance.isPaused = false;
		}

		// デバッグのシードキー
		public int itemSeed { get; set; }

		// alias
		public int floorSeed
		{
			// Seed for floor generation, equal to the system game seed plus the current floor. The
			// sum is checked in long so that it cannot wrap around. For example, with seed
			// int.MaxValue - 2 and floor 5, the sum passes int.MaxValue, and the getter returns
			// -(int.MaxValue - 2) + 5 instead.
			get
			{
				int systemSeed = Singleton<SystemManager>.Instance.gameSeed;

				// オーバーフロー判定
				if ((long)systemSeed + floor >= int.MaxValue)
				{
					Debug.LogError("桁あふれ");
					return -systemSeed + floor;
				}

				return floor + systemSeed;
			}
		}

		public int floorSeedItem
		{
			get
			{
				// Works the same way as floorSeed, but on itemSeed, and reflesh uses it to seed
				// item randomness for each floor.
				if ((long)itemSeed + floor >= int.MaxValue)
				{
					Debug.LogError("桁あふれ");
					return -itemSeed + floor;
				}

				return floor + itemSeed;
			}
		}

		public GameObject stage { get; private set; }

		public static Inventory inventory
		{
			get
			{
				return InventoryManager.inventory;
			}
		}

		public static Player player
		{
			get
			{
				// Returns null when no GameManager instance exists. The static getters for the
				// camera and parents further down do not check for this.
				return Singleton<GameManager>.Instance?.playerI;
			}
		}

		public Player playerI { get; private set; }

		private Vector3 positionBackup { get; set; }

		public static GameCamera gameCamera
		{
			get
			{
				return Singleton<GameManager>.Instance.Camera;
			}
		}

		public int baseLevel
		{
			// Enemy level for the current fight. In boss battles it comes from the system boss
			// level, lowered by 10 on Maniac difficulty (a boss level of 60 gives 50). In other
			// modes floor is 1-based, so it indexes Floors[floor - 1], and maniac mode adds 55 (an
			// EnemyLevel of 12 gives 67).
			get
			{
				if (Mode == GameMode.BossBattle)
				{
					//ボスバトル
					if (Singleton<SystemManager>.Instance.setting.difficulty == GameDef.Difficulty.Maniac)
					{
						return Singleton<SystemManager>.Instance.bossLevel - 10;
					}
					else
					{
						return Singleton<SystemManager>.Instance.bossLevel;
					}
				}

				if (stageProfile == null) return 0;

				if (Singleton<SystemManager>.Instance.isManiacMode)
				{
					return stageProfile.Floors[floor - 1].EnemyLevel + 55;
				}

				return stageProfile.Floors[floor - 1].EnemyLevel;
			}
		}

		private float saveTimer { get; set; }

		//オブジェクトプール
		private ObjectPool numberPool { get; set; }

		private ObjectPool hitEffectPool { get; set; }

		private ObjectPool shadowPool { get; set; }

		private ObjectPool arrowPool { get; set; }

		private ObjectPool[] grassPools { get; set; }

		private ObjectPool healPool { get; set; }

		private ObjectPool materialPool { get; set; }

		private ObjectPool coinPool { get; set; }

		private ObjectPool warningPool { get; set; }

		private ObjectPool dieEffectPool { get; set; }

		private ObjectPool lightingPool { get; set; }

		/// <summary>
		/// Damage numbers come from their own pool. Once the pool count reaches 5, requestLast is
		/// used instead of request.
		/// </summary>
		public NumberControl getDamage()
		{
			if (numberPool.count >= 5)
			{
				return numberPool.requestLast<NumberControl>(objectPoolParent);
			}
			else
			{
				return numberPool.request<NumberControl>(objectPoolParent);
			}
		}

		/// <summary>
		/// Places a pooled damage number at the given world position and sets its value and color.
		/// </summary>
		public void setDamage(int num, Vector3 pos, Color color)
		{
			NumberControl value = getDamage();
			var tr = value.transform;
			tr.position = pos;
			value.set(num, color);
		}



		public BulletWarning setWarning(Vector3 pos)
		{
			BulletWarning warn = warningPool.request<BulletWarning>(objectPoolParent);
			warn.transform.position = pos;
			return warn;
		}

		/// <summary>
		/// index selects one of the pools built by initializeGrasses from the grass prefab array.
		/// Before that call, this does nothing.
		/// </summary>
		public void setGrass(Vector3 pos, int index)
		{
			if (grassPools == null)
			{
				return;
			}

			var grass = grassPools[index].request<PooledObject>(objectPoolParent);
			grass.transform.position = pos;
		}

		public void setDieEffect(Vector3 position)
		{
			var disEffect = dieEffectPool.request<PooledObject>(objectPoolParent);
			disEffect.transform.position = position;
		}

		/// <summary>
		/// The shadow pool is created on first use and added to pools, so it is cleared with the
		/// others when the floor changes.
		/// </summary>
		public SpriteShadow createShadow()
		{
			if (shadowPool == null)
			{
				shadowPool = new ObjectPool(Shadow, temp);
				pools.Add(shadowPool);
			}

			return shadowPool.request<SpriteShadow>(objectPoolParent);
		}

		public GameObject createKey()
		{
			return Instantiate(Key);
		}

		public GameObject createEliteStart()
		{
			return Instantiate(EliteStar);
		}

		/// <summary>
		/// Lazily creates its pool in the same way as createShadow, and returns the GameObject
		/// placed at position.
		/// </summary>
		public GameObject createLight(Vector3 position)
		{
			if (lightingPool == null)
			{
				lightingPool = new ObjectPool(Lighting, temp);
				pools.Add(lightingPool);
			}

			GameObject item = lightingPool.request<PooledObject>(objectPoolParent).gameObject;
			item.transform.position = position;
			return item;
		}

		public bullet.BulletStraight createArrow()
		{
			return arrowPool.request<bullet.BulletStraight>(objectPoolParent);
		}

		/// <summary>
		/// The pickup mode is assigned before setup so that setup sees it. This ordering is also
		/// used in createCoin.
		/// </summary>
		public void setMaterial(Vector3 pos, Inventory.Material orbType, DropItem.PickupMode pickupMode = DropItem.PickupMode.None)
		{
			DropOrb drop = materialPool.request<DropOrb>(objectPoolParent);
			drop.transform.position = pos;
			drop.pickupMode = pickupMode;
			drop.setup(orbType);
		}

		public void setHeal(Vector3 pos, DropHeal.Type type)
		{
			var heal = healPool.request<DropHeal>(objectPoolParent);
			heal.transform.position = pos;
			heal.setType(type);
		}

		/// <summary>
		/// Releases the loaded stage assets and the pet. The pet prefab reference is dropped before
		/// UnloadUnusedAssets, so the prefab can be counted as unused.
		/// </summary>
		private void OnDestroy()
		{
			if (chipInfo != null)
				Resources.UnloadAsset(chipInfo);
			if (stageProfile != null)
				Resources.UnloadAsset(stageProfile);
			if (petI != null)
			{
				GameObject.Destroy(petI.gameObject);
				petI = null;
			}

			if (petPrefab != null)
			{
				petPrefab = null;
				Resources.UnloadUnusedAssets();
			}
		}


		/// <summary>
		/// The Z rotation is a random angle between rotationZ - 0.1f.pi() and rotationZ +
		/// 0.1f.pi(), passed through deg() before it is set as the Euler angle. The effect type
		/// enum picks the animation index.
		/// </summary>
		public void setHitEffect(Vector3 pos, float rotationZ, CollisionData.HitEffectType type)
		{
			var effect = hitEffectPool.request<SpriteAnimation>(objectPoolParent);
			effect.animationIndex = (int)type;
			effect.transform.position = pos;
			effect.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(rotationZ - 0.1f.pi(), rotationZ + 0.1f.pi()).deg());
		}

		public StageGenerator stagegenerator { get; set; }

		public int filterIndex
		{
			get
			{
				// -1 means no stage profile is loaded, as in the modes that use a custom map.
				if (stageProfile == null) return -1;

				return stageProfile.FilterIndex;
			}
		}

		public int colorIndex { get; set; } = -1;

		public StageColor.ColorProfile stageColor
		{
			get
			{
				// colorIndex keeps -1 until reflesh copies it from the floor data, so stageColor
				// is null in the custom-map modes.
				if (colorIndex < 0) return null;

				return StageColor.Profiles[colorIndex];
			}
		}

		private Interactable selectedInteractable { get; set; }

		private float interactTimer { get; set; }

		public void registerInteractable(Interactable c)
		{
			interactableList.AddLast(c);
		}

		public void registerIcon(GameObject obj, IconData.Type type)
		{
			// In the custom-map modes the generator is assigned in the start routine. Before that,
			// icons are dropped silently.
			if (stagegenerator == null) return;

			stagegenerator.iconData.Add(new IconData(obj, stagegenerator.getAster(obj.transform.position), type));
		}

		/// <summary>
		/// Every frame, picks the nearest usable interactable and runs a hold-to-interact timer on
		/// it. The list is edited as it is walked: disposed entries are removed, with next saved
		/// before Remove.
		/// </summary>
		private void updateInteractable()
		{
			LinkedListNode<Interactable> node = interactableList.First;
			float minDsitance = float.MaxValue;
			Interactable selected = null;
			while (node != null)
			{
				if (node.Value.isDisposed)
				{
					LinkedListNode<Interactable> next = node.Next;
					interactableList.Remove(node);
					node = next;
					continue;
				}

				// This is a squared XY distance, and it is compared directly with range.
				float distance = node.Value.position.lengthXYSq(player.position);
				if (distance >= node.Value.range)
				{
					// Leaving range clears interacted, so the object can be used again after the
					// player walks away and comes back.
					node.Value.interacted = false;
					node = node.Next;
					continue;
				}

				// Inactive objects are skipped, and so is every object while the player is held in
				// Detention status.
				if (!node.Value.isActive || player.isTempStatusOld(Character.CharacterTempStatus.Detention))
				{
					node = node.Next;
					continue;
				}

				// An object that has already fired stays out of selection until the player leaves
				// its range.
				if (node.Value.interacted)
				{
					node = node.Next;
					continue;
				}

				if (distance < minDsitance)
				{
					minDsitance = distance;
					selected = node.Value;
				}

				node = node.Next;
			}

			//選択
			if (selectedInteractable != selected)
			{
				selectedInteractable = selected;
				interactTimer = 0;

				//消す
				if (selected == null)
				{
					ItemBarI.rate = 0;
					ItemBarI.gameObject.SetActive(false);
					itemText.isVisible = false;
				}
				else
				{
					//テキストを出す
					itemText.isVisible = true;
					itemText.text = selected.text;
				}
			}

			if (selectedInteractable != null)
			{
				ItemBarI.gameObject.SetActive(true);
				ItemBarI.gameObject.transform.position = selected.position;

				// The bar fills in proportion to the hold time. For example, with maxTime 2 and
				// 0.5 seconds held, rate is 0.25. When the time reaches maxTime, onInteract fires
				// once and interacted is set, so the next frame drops the object from selection.
				interactTimer += DeltaTimeController.getDeltaTime(DeltaTimeController.Type.Default);
				if (interactTimer >= selectedInteractable.maxTime)
				{
					ItemBarI.rate = 1;
					selectedInteractable.onInteract();
					selectedInteractable.interacted = true;
				}
				else
				{
					ItemBarI.rate = interactTimer / selectedInteractable.maxTime;
				}

				itemText.position = selected.position;
			}
		}

		private LinkedList<Interactable> interactableList { get; } = new LinkedList<Interactable>();

		public TextInformation itemText { get; set; } = new TextInformation();

		/// <summary>
		/// Coin fields are set before setup, because setup reads type, amount and pickup mode.
		/// </summary>
		public void createCoin(Vector3 position, Coin.CoinType type, int num, DropItem.PickupMode pickupMode = DropItem.PickupMode.None)
		{
			var pool = coinPool.request<Coin>(objectPoolParent);
			pool.transform.position = position;
			pool.coinType = type;
			pool.pickupMode = pickupMode;
			pool.num = num;
			pool.setup();
		}

		public MasterTable.DropLevel dropLevel { get; set; } = MasterTable.DropLevel.AllWeapon;

		/// <summary>
		/// Squared distance of the message now kept. float.MaxValue means no message is kept, so
		/// any message within range will be accepted.
		/// </summary>
		private float commonMessageLength { get; set; } = float.MaxValue;

		private LinkedList<string> battleLog = new LinkedList<string>();


		public static MasterTable table
		{
			get
			{
				return SystemManager.table;
			}
		}

		public Transform tempParent
		{
			get
			{
				return temp;
			}
		}

		/// <summary>
		/// Weapon drops are created fresh rather than pooled, and the sprite is copied from the
		/// item data.
		/// </summary>
		public void createDropItem(ItemData i, Vector3 position, DropItem.PickupMode pickupMode = DropItem.PickupMode.None)
		{
			DropWeapon drop = Instantiate(Weapon, position, Quaternion.identity, tempParent);
			drop.itemData = i;
			drop.pickupMode = pickupMode;
			drop.GetComponent<SpriteRenderer>().sprite = drop.itemData.sprite;
		}

		public void createPortion(Vector3 position)
		{
			Instantiate(Portion, position, Quaternion.identity, tempParent);
		}

		/// <summary>
		/// Makes a box that is Rare when isRareOnly is set, or when Random.Range(0, 10) returns 0
		/// (one chance in ten, since the int upper bound is exclusive). Otherwise it is Uncommon.
		/// The draw uses Unity's global Random, which initializeShop reseeds.
		/// </summary>
		public void generateTreasureBoxUnique(Vector3 position, int seed, bool isRareOnly = false)
		{
			if (TBox == null) return;

			//固有のみなのでランク別に決定しない。
			TreasureBox box = Instantiate(TBox, position, Quaternion.identity, tempParent);
			if (isRareOnly || Random.Range(0, 10) == 0)
			{
				box.setType(TreasureBox.TreasureType.Rare);
			}
			else
			{
				box.setType(TreasureBox.TreasureType.Uncommon);
			}

			box.randomSeed = seed;
		}


		public bool hasExitKey { get; set; }

		public bool requestExit { get; set; }

		public bool requestBossBattle { get; set; }

		public bool isUniqueRoomCleared { get; set; }

		public bool requestShop { get; set; }

		public bool isGameOver { get; set; }

		// リザルト
		public bool isResult { get; set; }

		// フェードインだけ
		private bool reqFadeIn { get; set; }

		// ショップ
		public Action onShopRequested { get; set; }

		public List<ItemData> shopList { get; set; }

		public PortionData shopPortionData { get; set; }

		public Vector3 bosstreasurePosition { get; set; }

		//墓石
		public RIP rip { get; private set; }

		/// <summary>
		/// Only the first tombstone is kept. Update clears rip at the start of every frame.
		/// </summary>
		public void registerRIP(RIP rip)
		{
			//最初だけ
			if (this.rip == null)
			{
				this.rip = rip;
			}
		}

		public string commonMessageText { get; private set; }

		public Vector3 commonMessagePosition { get; private set; }

		/// <summary>
		/// Keeps the message whose position is closest to the player. Anything with a squared
		/// distance of 64 * 64 or more (64 units) is ignored, and an equal distance replaces the
		/// message already kept. clearCommonMessage has to run before a farther message can take
		/// over.
		/// </summary>
		public void setCommonMessage(Vector3 position, string text)
		{
			//プレイヤーからの距離が近いほうを選ぶ。
			float len = position.lengthXYSq(player.position);
			if (len > commonMessageLength)
			{
				return;
			}

			if (len >= 64 * 64)
			{
				return;
			}

			commonMessageLength = len;
			commonMessageText = text;
			commonMessagePosition = position;
		}

		public void clearCommonMessage()
		{
			commonMessageLength = float.MaxValue;
			commonMessageText = string.Empty;
		}

		/// <summary>
		/// Falls back to the stage transform when TempParent is not assigned. This is why stage
		/// must be set before Start builds the pools.
		/// </summary>
		public static Transform temp
		{
			get
			{
				if (Singleton<GameManager>.Instance.TempParent != null)
				{
					return Singleton<GameManager>.Instance.TempParent;
				}

				return Singleton<GameManager>.Instance.stage.transform;
			}
		}

		public static Transform objectPoolParent
		{
			get
			{
				return Singleton<GameManager>.Instance.ObjectPoolParent;
			}
		}

		// ボス用
		public int arenaWave { get; set; }

		public float arenaRestTime { get; set; }


		public void pushBattleLog(string text)
		{
			battleLog.AddLast(text);
		}

		public bool hasBattleLog
		{
			get
			{
				return battleLog.Count > 0;
			}
		}

		/// <summary>
		/// Throws when the log is empty, because First is null then. Callers check hasBattleLog
		/// first. Entries come out in FIFO order.
		/// </summary>
		public string popBattleLog()
		{
			string popedText = battleLog.First.Value;
			battleLog.RemoveFirst();
			return popedText;
		}


		// ショップ作成
		public void initializeShop()
		{
			// Reseeding Unity Random with the saved store seed makes the shop list the same each
			// time for that seed. updateSeed changes the seed when a floor ends or the stage is
			// cleared.
			Random.InitState(Singleton<SystemManager>.Instance.userData.storeSeed);

			var (maxLevel, minLevel) = Singleton<SystemManager>.Instance.getItemLevels();
			shopList = table.generateStoreEquipment(maxLevel, minLevel);
		}

		// マップから再開
		private void initSuspend()
		{
			// The saved floor is stored minus one, because reflesh adds one before it builds. A
			// save on floor 4 is restored as 3, and reflesh turns it back into 4.
			floor = Singleton<SystemManager>.Instance.suspendData.floor - 1;
			var level = Singleton<SystemManager>.Instance.level;
			parameter.maxHP = (int)(table.getHP(level) * inventory.orbHPRate);
			// Saved HP and potion count are capped to the current maximums. suspendData is cleared
			// afterward, so a save is used only once.
			parameter.hp = Singleton<SystemManager>.Instance.suspendData.hp.min(parameter.maxHP);
			itemSeed = Singleton<SystemManager>.Instance.suspendData.itemSeed;
			Singleton<SystemManager>.Instance.playtime = Singleton<SystemManager>.Instance.suspendData.playtime;
			inventory.portionCount = Singleton<SystemManager>.Instance.suspendData.portion.min(Singleton<SystemManager>.Instance.skillData.portionNum);

			Singleton<SystemManager>.Instance.suspendData = null;
		}

		// フロアから開始
		private void startNormal()
		{
			if (Singleton<SystemManager>.Instance.suspendData != null)
			{
				initSuspend();
			}
			else
			{
				// 最初から
				floor = 0;
				// A new run takes its item seed from the tick count.
				itemSeed = Environment.TickCount;
			}

			// ステージの読み込み
			setupStage();

			setupUniqueMap();

			// updateを回避するためリフレッシュ
			reflesh();
		}

		public List<(StageProfileResource.UniqueMapWork first, StageProfileResource.UniqueMapWork second)> uniqueMapList { get; set; } = new List<(StageProfileResource.UniqueMapWork first, StageProfileResource.UniqueMapWork second)>();

		private List<StageProfileResource.UniqueMapWork> uniqueWorkList { get; set; } = new List<StageProfileResource.UniqueMapWork>();

		/// <summary>
		/// Decides up front which special rooms each floor gets, with one tuple per floor index.
		/// Floors 0 and 1 never get one. Each floor passes 75 to AppRandom.check, except floor 3,
		/// which passes 0.35f, and floor 4, which passes 0.5f. A further check decides between one
		/// room, two different rooms, or none.
		/// </summary>
		private void setupUniqueMap()
		{
			uniqueMapList.Clear();

			//リセットしないと、ずれる
			AppRandom.stageRandom = new System.Random(floorSeed);
			if (stageProfile.UniqueMaps == null || stageProfile.UniqueMaps.Count == 0)
			{
				Debug.Log("Unique map is not exist");
				return;
			}


			for (int i = 0; i < maxFloor; i++)
			{
				if (i < 2)
				{
					uniqueMapList.Add((null, null));
					continue;
				}

				float persents = 75;
				if (i == 3)
				{
					persents = 0.35f;
				}
				else
				if (i == 4)
				{
					persents = 0.5f;
				}

				if (AppRandom.check(AppRandom.stageRandom, persents))
				{
					//一部屋？
					if (AppRandom.check(AppRandom.stageRandom, 0.75f))
					{
						uniqueMapList.Add((getUniqueMap(), null));
					}
					else
					if (AppRandom.check(AppRandom.stageRandom, 0.25f))
					{
						//二部屋
						var map1 = getUniqueMap();
						var map2 = getUniqueMap(map1);
						uniqueMapList.Add((map1, map2));
					}
					else
					{
						uniqueMapList.Add((null, null));
					}
				}
				else
				{
					uniqueMapList.Add((null, null));
				}
			}
		}

		public int maxFloor
		{
			get
			{
				return stageProfile.Floors.Length;
			}
		}

		/// <summary>
		/// Picks a random unique map from the stage profile, leaving out ignore by reference so
		/// that a pair has two different rooms. Returns null when nothing is left, for example when
		/// there is only one map and it is the one being ignored.
		/// </summary>
		private StageProfileResource.UniqueMapWork getUniqueMap(StageProfileResource.UniqueMapWork ignore = null)
		{
			uniqueWorkList.Clear();

			for (int j = 0; j < stageProfile.UniqueMaps.Count; j++)
			{
				var work = stageProfile.UniqueMaps[j];
				if (work == ignore) continue;

				uniqueWorkList.Add(work);
			}

			if (uniqueWorkList.Count == 0)
			{
				return null;
			}

			return uniqueWorkList.random(AppRandom.stageRandom);
		}

		/// <summary>
		/// Static, so HP and other stats carry over when reflesh destroys and rebuilds the player.
		/// floor is static as well, and it is 1-based once a floor is built.
		/// </summary>
		public static PlayerParameter parameter { get; set; } = new PlayerParameter();

		public static int floor { get; set; } = 0;

		/// <summary>
		/// Sets max HP and current HP to the level's table value times the orb HP rate, truncated
		/// to int, and restarts playtime.
		/// </summary>
		public void resetPlayerParameter()
		{
			int level = Singleton<SystemManager>.Instance.level;
			parameter.hp = parameter.maxHP = (int)(table.getHP(level) * inventory.orbHPRate);

			Singleton<SystemManager>.Instance.playtime = 0;
		}

		// マップから開始（デバッグ）
		private void startDebug()
		{
			resetPlayerParameter();

			initCharacters();

			//ステージ
			stage = this.gameObject;

			stagegenerator = CustomGenerator;
			stagegenerator.setupCustomMap(CustomAStar);
		}

		// マップから開始（拠点）
		private void startBase()
		{
			resetPlayerParameter();
			initCharacters();

			//ステージ
			stage = this.gameObject;

			stagegenerator = CustomGenerator;
			stagegenerator.setupCustomMap(CustomAStar);
		}

		/// <summary>
		/// Faces the player upward, uses TempParent as the stage, and also initializes the
		/// inventory.
		/// </summary>
		private void startArena()
		{
			resetPlayerParameter();
			initCharacters();

			playerI.moveDirection = 0.5f.pi();

			//ステージ
			stage = TempParent.gameObject;

			stagegenerator = CustomGenerator;
			stagegenerator.setupCustomMap(CustomAStar);

			Singleton<InventoryManager>.Instance.initialize();
		}

		/// <summary>
		/// Does not reset player parameters, so HP carries over from the stage before. When
		/// resuming, initSuspend sets floor to the saved floor minus one, and the increment below
		/// restores it.
		/// </summary>
		private void startBossBattle()
		{
			initCharacters();

			playerI.moveDirection = 0.5f.pi();

			//ステージ
			stage = TempParent.gameObject;

			// 特殊でないシーンは任せる。
			if (CustomGenerator != null)
			{
				stagegenerator = CustomGenerator;
				stagegenerator.setupCustomMap(CustomAStar);
			}

			// 再開時だけ分岐
			if (Singleton<SystemManager>.Instance.suspendData != null)
			{
				initSuspend();
			}

			floor++;
		}

		// チュートリアル
		private void startTutorial()
		{
			resetPlayerParameter();
			initCharacters();

			playerI.moveDirection = 0.5f.pi();

			//ステージ
			stage = TempParent.gameObject;

			stagegenerator = CustomGenerator;
			stagegenerator.setupCustomMap(CustomAStar);
		}


		/// <summary>
		/// Spawns the player and, except in Farm, Tutorial and Arena, the active pet along with its
		/// icon. The pet prefab is loaded from Resources on first use and cached. The player is
		/// bound to the shared static parameter and becomes the camera's target.
		/// </summary>
		private void initCharacters()
		{
			playerI = Instantiate(PlayerPrefab);

			//アクセサリ
			var pet = Singleton<SystemManager>.Instance.pet;
			if (pet != null && Mode != GameMode.Farm && Mode != GameMode.Tutorial && Mode != GameMode.Arena)
			{
				if (petPrefab == null)
				{
					//アクセサリ
					petPrefab = Resources.Load<Enemy>("Enemies\\Enemy" + pet.category.ToString());
				}
				if (petPrefab != null)
				{
					petI = Instantiate(petPrefab, temp);
					if (petI != null)
					{
						petI.petWork = pet;

						//アイコンをつける
						var cmp = Instantiate(PetIcon, petI.transform);
						cmp.owner = petI;
					}
				}
			}

			playerI.parameter = parameter;
			gameCamera.player = playerI;
		}

		public MapChipResource chipInfo { get; private set; }

		public StageProfileResource stageProfile { get; private set; }

		public Enemy petPrefab { get; private set; }

		public Enemy petI { get; private set; }

		// ロード
		private void setupStage()
		{
			// Builds the path Stages\Name\Name plus the variation number, for example Stages\X\X2
			// for variation 2, or Stages\X\X for 0. The profile path adds "_" and the difficulty
			// name.
			var stageName = Singleton<SystemManager>.Instance.setting.stageName.ToString();
			var fileName = stageName;
			if (Singleton<SystemManager>.Instance.setting.stageVariation != 0)
			{
				fileName += Singleton<SystemManager>.Instance.setting.stageVariation.ToString();
			}
			var defFilePath = AppString.build("Stages\\").Append(stageName).Append("\\").Append(fileName).ToString();


			// UnloadAssetだけだとメモリが増え続けてしまう。
			// 構造は不明。
			// 本来の使い方はasyncとアドレス指定、参照計算だが、
			// メモリが足りないので無料で出来る対応はUnloadAssetだけ。
			// 参照できなくなるモノは消えなくなる？
			if (chipInfo != null)
				Resources.UnloadAsset(chipInfo);
			if (stageProfile != null)
				Resources.UnloadAsset(stageProfile);

			chipInfo = Resources.Load<MapChipResource>(defFilePath);
			// On a failed load the method logs and returns, which leaves the asset null and
			// dropLevel as it was.
			if (chipInfo == null)
			{
				Debug.Log("Load chipInfo failed." + defFilePath);
				return;
			}

			//ファイル名だけ変える
			stageProfile = Resources.Load<StageProfileResource>(AppString.build(defFilePath).Append("_")
				.Append(Singleton<SystemManager>.Instance.setting.difficulty.ToString()).ToString());
			if (stageProfile == null)
			{
				Debug.Log("Load stageProfile failed." + defFilePath);
				return;
			}

			// 拾える最大ランク
			if (Singleton<SystemManager>.Instance.isManiacMode)
			{
				Singleton<GameManager>.Instance.dropLevel = MasterTable.DropLevel.MaterialB;
			}
			else
			if (Singleton<SystemManager>.Instance.setting.difficulty == GameDef.Difficulty.Hard)
			{
				Singleton<GameManager>.Instance.dropLevel = MasterTable.DropLevel.MaterialA;
			}
			else
			if (Singleton<SystemManager>.Instance.setting.difficulty == GameDef.Difficulty.Expert
				|| Singleton<SystemManager>.Instance.setting.difficulty == GameDef.Difficulty.Maniac)
			{
				Singleton<GameManager>.Instance.dropLevel = MasterTable.DropLevel.MaterialB;
			}
			else
			if (Singleton<SystemManager>.Instance.scenario.isScenario(Scenario.ScenarioFlag.MainScenario02_Swamp))
			{
				Singleton<GameManager>.Instance.dropLevel = MasterTable.DropLevel.AllWeapon;
			}
			else
			if (Singleton<SystemManager>.Instance.scenario.isScenario(Scenario.ScenarioFlag.MainScenario01_Forest))
			{
				Singleton<GameManager>.Instance.dropLevel = MasterTable.DropLevel.WepB;
			}
			else
			{
				Singleton<GameManager>.Instance.dropLevel = MasterTable.DropLevel.WepA;
			}
		}

		// リフレッシュ
		private void reflesh()
		{
			floor += 1;

			//再現性のため
			AppRandom.stageRandom = new System.Random(Singleton<GameManager>.Instance.floorSeed);
			AppRandom.itemRandom = new System.Random(floorSeedItem);

			if (player != null)
			{
				Destroy(player.gameObject);
			}

			if (stage != null)
			{
				Destroy(stage);
			}

			// A floor number past the profile's floor count goes back to floor 1 instead of
			// indexing out of range.
			if (floor - 1 >= stageProfile.Floors.Length)
			{
				Debug.LogError("不正なフロアです" + (floor - 1));
				floor = 1;
			}

			// カラー
			Singleton<GameManager>.Instance.colorIndex = stageProfile.Floors[floor - 1].ColorIndex;

			//ステージ
			stage = Instantiate(StagePrefab);
			stagegenerator = stage.GetComponent<StageGenerator>();

			stagegenerator.chipInfo = chipInfo;
			stagegenerator.stageProfile = stageProfile;

			// The player must exist before generateStage, and initCharacters also spawns the pet
			// that is placed below.
			initCharacters();

			stagegenerator.generateStage();


			initializeShop();

			var pos = stagegenerator.playerPosition;
			playerI.transform.position = pos;

			// ペットは、そばに配置する？
			if (petI != null)
			{
				var room = stagegenerator.getRoom(pos);
				if (room != null)
				{
					// The pet goes to a random safe cell in the player's room. The draw uses
					// freeRandom, so it does not move the seeded stage sequence.
					petI.transform.position = room.safeArea[AppRandom.range(AppRandom.freeRandom, 0, room.safeArea.Count)];
				}
				else
				{
					petI.transform.position = pos;
				}
			}

			gameCamera.reset();
			gameCamera.cachedCamera.backgroundColor = chipInfo.SolidColor;
			gameCamera.cachedCamera.clearFlags = CameraClearFlags.SolidColor;

			// Per-floor flags are reset here, so requests from the floor before (exit, boss, fade,
			// shop) do not carry over.
			hasExitKey = false;
			requestExit = false;

			isUniqueRoomCleared = false;
			requestBossBattle = false;
			reqFadeIn = false;

			//ショップリクエスト
			requestShop = false;

			//bgm
			Singleton<BgmManager>.Instance?.play(chipInfo.BGM);
		}

		// 墓石を出したらやる
		public Action onContinue { get; set; }

		public Action onGameOver { get; set; }

		public Action onGameClear { get; set; }


		/// <summary>
		/// The mode setup runs first, because the pools below use temp, which can fall back to the
		/// stage that setup creates.
		/// </summary>
		private void Start()
		{
			switch (Mode)
			{
				case GameMode.Normal: startNormal(); break;

				case GameMode.Debug: startDebug(); break;

				case GameMode.Base: startBase(); break;

				// Farm uses the base setup, then places the player at a fixed spot, facing the
				// opposite way with the sprite flipped.
				case GameMode.Farm: startBase();
					playerI.transform.position = new Vector3(232, -57, 0);
					playerI.moveDirection = -Mathf.PI;
					playerI.flipSplite(true);
					break;

				case GameMode.BossBattle: startBossBattle(); break;

				case GameMode.Arena: startArena(); break;

				case GameMode.Tutorial: startTutorial(); break;
			}

			//オブジェクトプールの初期化
			numberPool = new ObjectPool(DamageNumber, temp);
			// warningPool is not added to pools, so the disposeAll pass on floor change does not
			// touch it.
			warningPool = new ObjectPool(Warning, temp);
			hitEffectPool = new ObjectPool(HitEffect, temp);
			arrowPool = new ObjectPool(Arrow, temp);
			healPool = new ObjectPool(Heal, temp);
			materialPool = new ObjectPool(Orb, temp);
			dieEffectPool = new ObjectPool(DieEffect, temp);
			coinPool = new ObjectPool(Coin, temp);

			pools.Add(numberPool);
			pools.Add(hitEffectPool);
			pools.Add(arrowPool);
			pools.Add(healPool);
			pools.Add(materialPool);
			pools.Add(coinPool);
			pools.Add(dieEffectPool);


			// スタックオーバーフロー回避のため、初回は別途initializeをかける
			if (Singleton<SystemManager>.Instance.reqInitialize)
			{
				Singleton<SystemManager>.Instance.reqInitialize = false;
				Singleton<InventoryManager>.Instance.initialize();
			}
		}

		/// <summary>
		/// Builds one pool per grass prefab. The array index is the one that setGrass takes.
		/// </summary>
		public void initializeGrasses(PooledObject[] grassPrefabs)
		{
			if (grassPrefabs == null)
			{
				return;
			}

			grassPools = new ObjectPool[grassPrefabs.Length];
			for (int i = 0; i < grassPrefabs.Length; i++)
			{
				grassPools[i] = new ObjectPool(grassPrefabs[i], temp);
				pools.Add(grassPools[i]);
			}
		}

		private List<ObjectPool> pools { get; set; } = new List<ObjectPool>();

		/// <summary>
		/// Revives the player and clears the game-over and result flags so that Update runs again.
		/// It also marks the run as continued, so the next game over goes straight to onGameOver.
		/// Pet skill use counts are reset, and outside Arena the resumable save is written.
		/// </summary>
		public void gameContinue()
		{
			player.revive();

			Singleton<SystemManager>.Instance.isContinued = true;
			isGameOver = false;

			isResult = false;

			//アルケミ復活
			if (EnemyManager.Instance != null)
			{
				foreach (var enemy in EnemyManager.Instance.enemyWorks)
				{
					if (enemy == null) continue;
					if (!enemy.isPet) continue;

					enemy.usedPetSkills = 0;
				}
			}

			if (Mode != GameMode.Arena)
			{
				Singleton<SystemManager>.Instance.saveSuspend(true);
			}
		}

		private void updateSeed()
		{
			Singleton<SystemManager>.Instance.userData.storeSeed = AppRandom.freeRandom.Next();
			Singleton<SystemManager>.Instance.userData.farmSearchSeed = AppRandom.freeRandom.Next();
		}

		/// <summary>
		/// Heals the player when the pet's recovery skill has not been used. The amount depends on
		/// the skill rank and the pet's level.
		/// </summary>
		private void checkPetHeal()
		{
			// ペットヒール処理
			if (petI != null && petI.petWork != null && petI.isPetRecoverySkillUnused())
			{
				player.addHP(MasterTable.getPetHealRate(petI.petWork.getSkillRank(MasterTable.PetSkills.RecoveryHP), petI.petWork.level));
			}
		}


		/// <summary>
		/// Flags are handled in priority order: result, pause, clear, game over, exit request, then
		/// normal play. Each one that is handled returns at once, so only one of them runs per
		/// frame.
		/// </summary>
		private void Update()
		{
			rip = null;

			//デバッグ用のもの
			if (isResult)
			{
				return;
			}

			//ポーズ中
			if (isPaused)
			{
				return;
			}

			// A clear saves, deletes the resumable save and sets isResult, so this branch runs
			// only once.
			if (isCleared)
			{
				updateSeed();
				Singleton<SystemManager>.Instance.requestSave(true, AppSaveData.SaveOption.Normal);
				Singleton<SystemManager>.Instance.deleteSuspendData();
				isResult = true;
				onGameClear?.Invoke();
				return;
			}

			if (isGameOver)
			{
				isResult = true;
				Singleton<SystemManager>.Instance.requestSave(true, AppSaveData.SaveOption.Normal);
				// ゲームオーバーは再開ナシ。
				Singleton<SystemManager>.Instance.deleteSuspendData();

				// The first game over offers a continue through onContinue. After gameContinue has
				// been used, onGameOver ends the run.
				if (Singleton<SystemManager>.Instance.isContinued)
				{
					onGameOver?.Invoke();
				}
				else
				{
					onContinue?.Invoke();
				}
				return;
			}

			if (requestExit)
			{
				// Finishing the tutorial records the tutorial scenario flag, saves, and goes to
				// the base.
				if (Singleton<SystemManager>.Instance.isTutorial)
				{
					//本来のスタート地点
					Singleton<SystemManager>.Instance.playMode = SystemManager.PlayMode.Title;
					Singleton<SystemManager>.Instance.requestLoad();
					Singleton<SystemManager>.Instance.scenario.addSenario(Scenario.ScenarioFlag.Tutorial);
					Singleton<SystemManager>.Instance.requestSave(true, AppSaveData.SaveOption.Normal);
					Singleton<SystemManager>.Instance.gotoBase();
				}
				else
				if (floor >= maxFloor)
				{
					updateSeed();

					checkPetHeal();

					var work = chipInfo;
					var area = work.NextArea.ToString();

					//終了
					if (work.NextArea == StageDef.Area.End)
					{
						Singleton<SystemManager>.Instance.stageClear();
						isCleared = true;
						isResult = true;

						onGameClear?.Invoke();
					}
					else
					if (area.Contains("Boss"))
					{
						//ボス
						Singleton<SystemManager>.Instance.startBossBattleFromStage();
					}
				}
				else
				{
					//回避処理を削除
					foreach (var pool in pools)
					{
						pool.disposeAll();
					}

					updateSeed();

					checkPetHeal();
					reflesh();

					Singleton<SystemManager>.Instance.requestSave(true, AppSaveData.SaveOption.Normal);
					Singleton<SystemManager>.Instance.saveSuspend(true);
				}
				return;
			}

			if (reqFadeIn)
			{
				Singleton<FadeManager>.Instance.fadeIn();
				reqFadeIn = false;
			}
			else
			{
				//結果入力
				if (!isBossDefeated && Mode != GameMode.Arena)
				{
					// Playtime is not counted after the boss is defeated, or in Arena.
					Singleton<SystemManager>.Instance.playtime += Time.deltaTime;
				}

				updateInteractable();

				if (requestShop)
				{
					requestShop = false;
					onShopRequested?.Invoke();
				}

				switch (Mode)
				{
					case GameMode.Normal:
					case GameMode.BossBattle:
						// 一定時間で保存
						saveTimer -= DeltaTimeController.getDeltaTime(DeltaTimeController.Type.Default);
						if (saveTimer <= 0)
						{
							Singleton<SystemManager>.Instance.saveSuspend();
							saveTimer += 15 * 60;
						}
						break;
				}
			}
		}
	}
}
