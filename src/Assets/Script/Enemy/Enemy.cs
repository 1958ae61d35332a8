/*
 * Drives a hostile or pet-controlled character on top of Character: it picks its parameter
 * resource in Awake, sets HP, DP and its display text in Start, then each Update runs pet support,
 * refreshes the A* controller for its room, updates player detection and regenerates DP. Chase
 * movement re-runs the stage generator's path search into a reused list and walks its points,
 * falling back to a straight line when no controller or path exists. Damage handling applies
 * element statuses, knockback and stagger from DP, and death awards experience, counts kills and
 * spawns drops. Pets share this code but skip damage, use a Player category and carry a bitmask of
 * spent one-time skills.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System;
using System.Collections.Generic;
using app.manager;

namespace app
{
	public class Enemy : Character
	{
		/// <summary>
		/// Point the path-following code currently steers toward; it is a path point, or targetPos
		/// once the path runs out.
		/// </summary>
		private Vector3 destination;
		/// <summary>
		/// Set in the inspector; Start copies it into isBoss and isStrong, and onDie uses it to
		/// pick which kill counter to increment.
		/// </summary>
		[SerializeField] private EnemyType EType;
		public enum EnemyType
		{
			Normal,
			Strong,
			Boss
		}

		/// <summary>
		/// Countdown for path re-search in chase; it counts down by deltaTime and gains 60 each
		/// time it expires, so the search runs roughly every 60 time units.
		/// </summary>
		private float pathTimer { get; set; }
		/// <summary>
		/// Index into pathContainer of the next point to reach; chase can skip it forward past
		/// several points at once.
		/// </summary>
		private int pathIndex { get; set; }
		/// <summary>
		/// Reused buffer that searchPath fills with the route from position to targetPos.
		/// </summary>
		private List<Vector3> pathContainer { get; set; } = new List<Vector3>();

		public float moveSpeed
        {
			// Ice halves the speed; an override above zero replaces the parameter speed but is
			// still halved, e.g. param.MoveSpeed 4 under Ice gives 2.
			get
            {
				float rate = 1.0f;

				if ( isBadStatus( BadStatus.Ice ) )
				{
					rate = 0.5f;
				}

				if ( moveSpeedOW > 0.0f )
					return moveSpeedOW * rate;

				return param.MoveSpeed * rate;
			}
        }
		/// <summary>
		/// Negative means no override, so moveSpeed falls back to param.MoveSpeed.
		/// </summary>
		protected float moveSpeedOW { get; set; } = -1.0f;

		/// <summary>
		/// Multiplier applied in onAttackHit to this enemy's outgoing damage.
		/// </summary>
		protected float attackRate { get; set; } = 1.0f;

		/// <summary>
		/// Reassigned every Update from the stage generator for the current position, so it is null
		/// outside a pathfinding area.
		/// </summary>
		public AStarController astar { get; protected set; }
		protected bool noUseAstar { get; set; }

		// プレイヤーに直線で進む
		private void chaseDirect()
        {
			// Uses targetPos rather than playerPosition, so this follows whatever target was last
			// set, such as an escape point.
			Vector3 dir = (targetPos - position);
			dir = dir.normalized;
			float speed = moveSpeed;
			moveDirection = dir.atan2();
			moveDelta( dir.x * speed, dir.y * speed );

			// Zeroing the timer makes the next chase call search again at once instead of waiting
			// out the 60 units.
			pathTimer = 0.0f;
		}

		public void moveAndSetDirection( float x, float y )
        {
			// The direction is taken from the raw components, and the same components scale the
			// speed, so callers pass a unit vector to move at exactly moveSpeed.
			moveDirection = Mathf.Atan2( y, x );

			var moveSpeed = this.moveSpeed;
			moveDelta( x * moveSpeed, y * moveSpeed );
		}

		public void moveDeltaDirection(float direction)
        {
			var moveSpeed = this.moveSpeed;
			// direction is in radians; cos and sin give a unit step scaled by moveSpeed.
			moveDelta( direction.cos() * moveSpeed, direction.sin() * moveSpeed );
		}

		public void updatePathDestination()
        {
			if( astar == null )
            {
				destination = targetPos;
			}

            // The search result overwrites any destination chosen above; an empty result falls
            // back to the target itself.
            Singleton<GameManager>.Instance.stagegenerator.searchPath( position, targetPos, pathContainer );
			if( pathContainer.Count > 0)
            {
				destination = pathContainer[0];
            }
            else
            {
				destination = targetPos;
			}
			updatePath();
			moveDirection = (destination - position).radZ();
			pathIndex = 0;
		}

		public void updatePath()
        {
			if( pathContainer == null || pathContainer.Count == 0 )
            {
				return;
            }

			if( pathIndex >= pathContainer.Count - 1 )
            {
				return;
			}

            // Within 32 units (squared distance 1024) of the current point counts as reached, so
            // the index moves on; e.g. 30 units away gives 900, which advances.
            if ( position.lengthSq( pathContainer[pathIndex] ) <= 32.0f * 32.0f )
            {
				++pathIndex;
            }

			// The index never goes past the last point because of the early return above, so the
			// final point stays the destination.
			destination = pathContainer[pathIndex];
		}

		public void updatePathDirection()
        {
			moveDirection = (destination - position).radZ();
		}

		// 指定したキャラクターに近づく
		public void chase()
		{
			// Without a controller, or when a subclass sets noUseAstar, the enemy walks straight
			// at the player with no path search.
			if( astar == null || noUseAstar )
			{
				destination = playerPosition;

				var dir = (destination - position).normalized;
				moveAndSetDirection( dir.x, dir.y );
				return;
			}

			// 経路探索のタイマーを動かす
			pathTimer -= deltaTime;
			if( pathTimer <= 0.0f )
			{
				// Adding rather than assigning keeps any overshoot below zero from the last frame.
				pathTimer += 60.0f;
				pathIndex = 0;

				// 移動経路を調査して取得する
				Singleton<GameManager>.Instance.stagegenerator.searchPath( position, targetPos, pathContainer );

				if( pathContainer.Count > 0 )
				{
					destination = pathContainer[0];
				}
				else
				{
					// No route was found, so this frame moves straight toward targetPos and resets
					// the timer to search again next call.
					chaseDirect();
					return;
				}
			}

			// 目標地点に向かう
			if( pathContainer.Count > 0 && pathIndex < pathContainer.Count )
			{
				var dir = (destination - position).normalized;
				moveAndSetDirection( dir.x, dir.y );

				// Scans from pathIndex to the end and keeps the last point within 16 units
				// (squared 256), so several close points are skipped together; e.g. if points 2
				// and 3 are both near, pathIndex becomes 4.
				int arrivalIndex = -1;
				for( int i = pathIndex; i < pathContainer.Count; ++i )
				{
					if( pathContainer[i].lengthXYSq( position ) < 16.0f * 16.0f )
					{
						arrivalIndex = i;
					}
				}

				// 目標地点にたどり着いたら次の目
				if( arrivalIndex >= 0 )
				{
					pathIndex = arrivalIndex + 1;
					updateDestination();
				}
			}
			else
			{
				// Path used up or empty between searches: head straight for targetPos.
				var dir = (targetPos - position).normalized;
				moveAndSetDirection( dir.x, dir.y );
			}
		}

		private void updateDestination()
        {
			// With no controller the destination is left unchanged.
			if( astar == null )
				return;

			if( pathIndex < pathContainer.Count )
            {
				destination = pathContainer[pathIndex];
            }
            else
            {
				// Past the last path point the target itself becomes the destination.
				destination = targetPos;
			}
		}

		// --------- 行動状態 ---------

		public override string detail => _detail;
		private string _detail { get; set; }
		/// <summary>
		/// An enemy with this set carries an exit key: Start attaches a key item to it, and onDie
		/// and OnDestroy set the manager's hasExitKey.
		/// </summary>
		public bool hasKey { get; set; }

		// ステートの種類
		public enum State
		{
			/// <summary>
			/// Values are cast to int for the base class state machine, so their order matters; Max
			/// is the count of real states.
			/// </summary>
			Wait = 0,
			Damage,
			Run,    // 走る
			Attack, // 攻撃
			AttackWait,	// 攻撃後の待機
			Escape,	// 逃げる
			Patrol,	// 巡回
			AttackStart,
			AttackEnd,
			Max,          // ステート数
		}

		private bool isState( State state ) => getCurrentStateID() == ( int )state;

		// ステートをセット
		protected void setState( State state ) =>	setState( ( int )state, false );

		// ステートを取得
		protected State getStateEnum() => ( State )getCurrentStateID();

		// ステートを文字列に変換
		protected override string getStateName( int stateID ) => ( ( State )stateID ).toString();


		// テクスチャを回復っぽい色に
		private float healTimer { get; set; }	// 回復時の演出をどれくらいの割合まで進めたか

		// HPを回復させる
		private const float HealTimerMax = 300.0f / 10.0f;
		/// <summary>
		/// Heals a fraction of max HP, e.g. maxHP 200 with the default 0.25 restores 50, clamped to
		/// maxHP, shows the amount as green damage text and starts the green tint that LateUpdate
		/// fades out.
		/// </summary>
		public void requestHealing( float val = 0.25f )
		{
			healTimer = HealTimerMax;

			// 回復させる
			int healValue = ( int )( this.maxHP * val );
			hp = ( hp + healValue ).min( this.maxHP );
			Singleton<GameManager>.Instance.setDamage( healValue, cog, Color.green );
		}

		/// <summary>
		/// Explicit reference cast, so it throws if param is not actually of type T.
		/// </summary>
		protected T getParameter<T>() where T : EnemyParameterResource
		{
			return ( T )( param );
		}

		/// <summary>
		/// Parameter sets chosen in Awake; Resource is the fallback when the Elite or Arena one is
		/// unassigned.
		/// </summary>
		[SerializeField] public EnemyParameterResource Resource;
		[SerializeField] private EnemyParameterResource ResourceElite;
		[SerializeField] private EnemyParameterResource ResourceArena;
		public EnemyParameterResource param { get; private set; }

		protected override CharacterParameterResource characterParameter => param;

		public EnemyManager.EnemyCategory enemyCategory => param.Category;

		public bool isElite { get; set; }

		/// <summary>
		/// A character is a pet exactly when petWork is assigned.
		/// </summary>
		public bool isPet => petWork != null;
		public PetData.Work petWork { get; set; }
		/// <summary>
		/// Bitmask of one-time pet skills already spent, one bit per PetSkills value.
		/// </summary>
		public int usedPetSkills { get; set; }
		protected const float PetChaseRange = 1.5f;
		protected const float PetSupportRange = 3.0f;
		protected Vector3 patrolPosition { get; set; }

		public enum PetState
        {
			Idle,
			Trace,
        }

		public PetState petState { get; private set; }
		private SpriteRenderer warning { get; set; }

		private Vector3 petTreasurePosition { get; set; }
		private int petSeed { get; set; }
		private MasterTable.PetSkills traceSkill { get; set; }

		protected float getTargetDistance() => getTargetPosition().lengthXY( position );

		// 戦闘区域外に出たか調べる
		protected bool checkPetRun()
        {
			// True when the target is two blocks or more away, while the pet is fetching treasure,
			// or always in Farm mode.
			return getTargetDistance() >= 2.0f.block() ||
				petState == PetState.Trace ||
				Singleton<GameManager>.Instance.Mode == GameManager.GameMode.Farm;
		}

		protected Vector3 getTargetPosition()
		{
			// Pets look at a patrol point in Farm mode, the treasure point while tracing, and
			// otherwise the player, as non-pets always do.
			if( isPet )
			{
				if( Singleton<GameManager>.Instance.Mode == GameManager.GameMode.Farm )
				{
					return patrolPosition;
				}
				if( petState == PetState.Trace )
				{
					return petTreasurePosition;
				}
				return playerPosition;
			}
			return playerPosition;
		}

		protected Vector3 getSafePosition()
		{
			// Falls back to the player position whenever there is no generator, room or safe area
			// to pick from.
			if ( gameManager.stagegenerator == null ) return playerPosition;

			var room = gameManager.stagegenerator.getRoom( position );
			if( room == null || room.safeArea == null )
            {
				return playerPosition;
			}
			return room.safeArea.random( AppRandom.freeRandom );
		}

		protected GameManager gameManager { get; private set; }

		protected override void Awake()
		{
			base.Awake();

			localCategory = GameModel.Category.Enemy;
			DamageColliderID = 0;

			// No GameManager also counts as arena, so the arena set is preferred there.
			if( Singleton<GameManager>.Instance == null || Singleton<GameManager>.Instance.Mode == GameManager.GameMode.Arena )
            {
				if( ResourceArena != null ) param = ResourceArena;
				else param = Resource;
			}
            else
            {
				// isElite is read here, so it only selects the elite set if it is already true
				// when Awake runs.
				param = isElite ? ResourceElite : Resource;
				if( param == null )
				{
					param = Resource;
				}
				if( param == null )
				{
					Debug.LogError( "Enemy parameter not found." );
				}
			}
		}

		protected int startStateID { get; set; }

		// 初期化
		protected override void Start()
		{
			base.Start();
			// Pets fight on the player's side for category checks.
			if( isPet ) localCategory = GameModel.Category.Player;
			warning = findSpecificComponentInChildren<SpriteRenderer>( "attack_warning" );
			if( warning != null )
			{
				warning.enabled = false;
			}

			// startStateID defaults to 0, which is State.Wait, unless a subclass sets it before
			// Start.
			setState( startStateID, false );
			gameManager = Singleton<GameManager>.Instance;
			if( param != null )
			{
				if( Singleton<SystemManager>.Instance.isManiacMode )
				{
					// Maniac mode uses the full table HP; otherwise three quarters, multiplied
					// before the integer divide, e.g. 400 becomes 300.
					initializeHP( table.getEnemyHP( level, param.HPRate ) );
				}
				else
				{
					initializeHP( table.getEnemyHP( level, param.HPRate ) * 3 / 4 );
				}
				initializeDP( param.DP );
			}
			if( hasKey )
            {
				// The key is parented to the enemy at its centre of gravity so it moves with it
				// until the enemy is gone.
				var item = Singleton<GameManager>.Instance.createKey();
				item.transform.SetParent( transform );
				item.transform.position = cog;
			}

			if( isElite )
			{
				// Elite text gets a bracketed prefix before the name and level; the monster text
				// index is the enemy category plus 2.
				var text = AppString.build( "[" );
				text.Append( TextManager.getText( TextManager.Category.System, 63 ) );
				text.Append( ']' );
				text.Append( TextManager.getText( TextManager.Category.Monster, ( int )enemyCategory + 2 ).ToString() );
				text.Append( " Lv." );
				text.Append( level );
				_detail = text.ToString();
			}
			else
			{
				_detail = AppString.build( TextManager.getText( TextManager.Category.Monster, ( int )enemyCategory + 2 ).ToString() ).Append( " Lv." ).Append( level ).ToString();
			}

			isBoss = EType == EnemyType.Boss;
			isStrong = EType == EnemyType.Strong;
		}

		// 行動パターンの思考レベルをHPから算出
		protected int getThinkLevel()
		{
			// 最初は理性的、HPが減ってくると本能的
			float r = ( float )hp / ( float )maxHP;
			// HP ratio above 0.7 gives 0, above 0.3 gives 1, otherwise 2; e.g. 50 of 100 HP gives
			// 1.
			int level = 0;
			if( r <= 0.3f ) level = 2;
			else if( r <= 0.7f ) level = 1;

			// 難易度に応じて変化
			if( Singleton<SystemManager>.Instance.setting.difficulty == GameDef.Difficulty.Lunatic ||
                Singleton<SystemManager>.Instance.setting.difficulty == GameDef.Difficulty.Expert )
            {
				// Lunatic and Expert always think at the top level regardless of HP.
				level = 2;
			}
			else if( Singleton<SystemManager>.Instance.setting.difficulty == GameDef.Difficulty.Easy )
			{
				// Easy raises level 0 to 1 but leaves 2 alone.
				level = level.max(1);
			}
			return level;
		}

		/// <summary>
		/// Returns true when the shield absorbed the hit; shieldHP is owned by the caller and
		/// drained through the ref parameter.
		/// </summary>
		protected bool checkGuard( CollisionContoller.DamageData data, bool isDamage, int damageState, ref float shieldHP )
		{
			// 毒ガス攻撃ならブロックできない
			if( data.coll.hasAttribute( CollisionData.Attribute.Poison ) )
            {
				return false;
			}

			// 盾が存在し、ダメージ中でなく、ジャストガード攻撃でなければブロック可能
			if( shieldHP > 0.0f && !isDamage && !data.coll.hasAttribute(CollisionData.Attribute.JustGuard) )
			{
				// The hit is blocked only when its direction is the opposite of the way the enemy
				// faces, e.g. facing Down blocks a hit classified as Up.
				var dir = GameModel.getDirection( data.damageDirection.normalizeRad() );
				bool isOpposite = false;

				switch( this.getDirection() )
                {
					case GameModel.Direction.Down:
						isOpposite = dir == GameModel.Direction.Up;
						break;
					case GameModel.Direction.Up:
						isOpposite = dir == GameModel.Direction.Down;
						break;
					case GameModel.Direction.Left:
						isOpposite = dir == GameModel.Direction.Right;
						break;
					case GameModel.Direction.Right:
						isOpposite = dir == GameModel.Direction.Left;
						break;
				}

				if( isOpposite )
				{
					shieldHP -= data.damage;
					// The whole hit goes into the shield, so the damage reported onward is zero.
					data.damage = 0;
					setDamageValue( data );
					if ( shieldHP <= 0.0f )
					{
						// The shield broke: enter the caller's damage state and play the break
						// effect and sound.
						setState( damageState );
						requestEffect( 0, 0.0f );
						requestSE( 0, 1 );
					}
					else
					{
						requestSE( 0 );
					}

					if ( !data.isFlag( CollisionContoller.DamageData.DamageFlag.NoHitEffect ) )
					{
						Singleton<GameManager>.Instance.setHitEffect( data.damagePosition, data.effectDirection, data.coll.HitEffect );
					}
					return true;
				}
			}
			return false;
		}

		// ペットスキルが使用済みか判定する
		private bool isUsedPetSkill( int skill, MasterTable.PetSkills check ) => ( skill & ( 1 << ( int )check ) ) != 0;

		// ペットの回復スキルが使用可能かチェックする
		public bool isPetRecoverySkillUnused()
        {
			if( petWork.hasSkill( MasterTable.PetSkills.RecoveryHP ) &&
				!isUsedPetSkill( usedPetSkills, MasterTable.PetSkills.RecoveryHP )
				)
			{
				return true;
			}
			return false;
		}

		

		private void updatePet()
        {
			// Range in blocks within which the pet can help the player.
			const float petEffectableRange = 3;

			if( getPlayerDistance() <= petEffectableRange.block() )
            {
				if( petWork.hasSkill( MasterTable.PetSkills.RecoveryHP ) &&
					!isUsedPetSkill( usedPetSkills, MasterTable.PetSkills.RecoveryHP )
				)
                {
					var player = GameManager.player;
					// The HP and MP heals each fire at most once, when the player is at or below
					// half, and then set their bit in usedPetSkills.
					if( player.hpRate <= 0.5f )
                    {
						player.addHP(
							MasterTable.getPetHealRate(
								petWork.getSkillRank( MasterTable.PetSkills.RecoveryHP ),
								petWork.level
							)
						);
						player.setHealEffect();
						usedPetSkills |= ( 1 << ( int )MasterTable.PetSkills.RecoveryHP );
						Singleton<GameManager>.Instance.pushBattleLog( TextManager.getText( TextManager.Category.System2, 15 ) );
					}
				}

				if( petWork.hasSkill( MasterTable.PetSkills.RecoveryMP ) &&
					!isUsedPetSkill( usedPetSkills, MasterTable.PetSkills.RecoveryMP )
				)
				{
					var player = GameManager.player;
					// Skipped on the player's first update, so MP is not healed before the player
					// is initialised.
					if( !player.isFirstUpdate && player.mpRate <= 0.5f )
					{
						player.addMP(
							MasterTable.getPetHealRate(
								petWork.getSkillRank( MasterTable.PetSkills.RecoveryMP ),
								petWork.level
							)
						);
						player.setHealEffect();
						usedPetSkills |= ( 1 << ( int )MasterTable.PetSkills.RecoveryMP );
						Singleton<GameManager>.Instance.pushBattleLog( TextManager.getText( TextManager.Category.System2, 16 ) );
					}
				}

				if( Singleton<SystemManager>.Instance.playMode != SystemManager.PlayMode.Base )
				{
					// 攻撃力増加
					if( petWork.hasSkill( MasterTable.PetSkills.AttackSupport ) )
                    {
						// Support rates are rewritten every frame the pet is in range.
						GameManager.player.petAttackRate = MasterTable.getPetSupportRate(
							petWork.getSkillRank( MasterTable.PetSkills.AttackSupport ),
							petWork.level
						);
                    }

					// 防御力増加
					if( petWork.hasSkill( MasterTable.PetSkills.DefenceSupport ) )
					{
						GameManager.player.petDefenceRate = MasterTable.getPetSupportRate(
							petWork.getSkillRank( MasterTable.PetSkills.DefenceSupport ),
							petWork.level
						);
					}
				}
			}

			// お宝を持ってくる機能チェック
			if( currentRoom != null && petState != PetState.Trace )
            {
				// 素材
				if( setupPetTrace( currentRoom.petMaterialSeed, MasterTable.PetSkills.FindMaterial ) )
                {
					currentRoom.petMaterialSeed = 0;
                }
				// コイン
				else if( setupPetTrace( currentRoom.petCoinSeed, MasterTable.PetSkills.FindCoin ) )
				{
					currentRoom.petCoinSeed = 0;
				}
				// 装備
				else if( setupPetTrace( currentRoom.petEquipmentSeed, MasterTable.PetSkills.FindEquipment ) )
				{
					currentRoom.petEquipmentSeed = 0;
				}
			}
		}

		protected bool setupPetTrace( int seed, MasterTable.PetSkills skill )
        {
			// A seed of 0 means the room has nothing of that kind, and the pet must own the skill.
			if( seed != 0 &&
				petWork.hasSkill( skill )
			)
			{
				petState = PetState.Trace;
				// The pet heads to a random point in the room's safe area, or to the player if
				// none exists.
				petTreasurePosition = getSafePosition();
				petSeed = seed;
				traceSkill = skill;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Ends a treasure trip: back to Idle, then the saved seed and skill produce a drop at the
		/// pet's position that is always picked up, with a battle log line.
		/// </summary>
		protected void onTraceFinished()
        {
			if( !isPet ) return;
            if( petState == PetState.Trace )
            {
				petState = PetState.Idle;

				switch( traceSkill )
                {
					case MasterTable.PetSkills.FindMaterial:
						{
							var drop = GameManager.table.getPetMaterial( petSeed, Singleton<GameManager>.Instance.dropLevel );
							if( drop != null )
                            {
								drop.drop( base.transform.position, DropItem.PickupMode.Always );
								Singleton<GameManager>.Instance.pushBattleLog( TextManager.getText( TextManager.Category.System2, 19 ) );
							}
						}
						break;
					case MasterTable.PetSkills.FindCoin:
						{
							var drop = GameManager.table.getPetCoin( petSeed, Singleton<GameManager>.Instance.baseLevel );
							if( drop != null )
							{
								drop.drop( base.transform.position, DropItem.PickupMode.Always );
								Singleton<GameManager>.Instance.pushBattleLog( TextManager.getText( TextManager.Category.System2, 18 ) );
							}
						}
						break;
					case MasterTable.PetSkills.FindEquipment:
						{
							var drop = GameManager.table.getPetEquipment( petSeed, 
								Singleton<GameManager>.Instance.baseLevel, 
								Singleton<GameManager>.Instance.dropLevel,
								GameManager.floor
							);
							if( drop != null )
							{
								drop.drop( base.transform.position, DropItem.PickupMode.Always );
								Singleton<GameManager>.Instance.pushBattleLog( TextManager.getText( TextManager.Category.System2, 17 ) );
							}
						}
						break;
				}
			}
		}

		// 更新
		protected override void Update()
		{
			if( isPet )
            {
				updatePet();
            }

			// 反動が無いなら軽い敵を押せる
			if( pressWork != null && param != null )
			{
				// Pets get weight -1 while enemies use their parameter weight.
				if( isPet ) 
					pressWork.weight = -1.0f;
				else
					pressWork.weight = param.DefaultWeight;
			}
			if( Singleton<GameManager>.Instance.stagegenerator != null )
			{
				// Refreshed before movement so chase and drop placement see the controller for the
				// current room.
				astar = Singleton<GameManager>.Instance.stagegenerator.getAster( position );
			}
			updateSearch();

			// Death checks run after base.Update so states set this frame take effect here.
			base.Update();
			// 死亡判定
			if( isStatus( CharacterStatus.DieEnd ) )
			{
				// DieEnd removes the object, which also runs OnDestroy.
				Destroy( gameObject );
				return;
			}
			if( isStatus( CharacterStatus.Die ) )
			{
				if( warning != null )
				{
					warning.enabled = false;
				}
				return;
			}

			if( warning != null && !isPet )
			{
				// The warning sprite shows while attacking or winding up, unless the attack hides
				// its icon; pets never show it.
				if( ( isTempStatus( CharacterTempStatus.Attack ) || isTempStatus( CharacterTempStatus.AttackStart ) ) && !isTempStatus( CharacterTempStatus.HideAttackIcon ) )
				{
					warning.enabled = true;
				}
				else
				{
					warning.enabled = false;
				}
			}

			// ダメージコリジョンを生成
			if( DamageColliderID >= 0 && !isTempStatus( CharacterTempStatus.NoDamage ) && !isPet )
			{
				// Requested every frame that the enemy can hurt by touch, with ID 0 set in Awake.
				cachedCollisionController.requestCollider( DamageColliderID );
			}

			// DPの自然回復
			if( dp < maxDP )
			{
				// DP regenerates at DPRecovery per unit of deltaTime, capped at maxDP.
				dp += deltaTime * param.DPRecovery;
				if( dp > maxDP ) dp = maxDP;
			}

			if( isElite )
			{
				if( isFind )
				{
					// While the player is noticed the regen timer stays at 120, so elite healing
					// only starts 120 units after the player is lost.
					eliteRecoveryTimer = 120.0f;
				}
				else
				{
					if( hp < maxHP )
					{
						eliteRecoveryTimer -= deltaTime;
						if( eliteRecoveryTimer < 0.0f )
						{
							// Heals 1% of maxHP but at least 1, e.g. maxHP 50 gives 1, then waits
							// 10 units for the next tick.
							hp += (maxHP / 100).max( 1 );
							eliteRecoveryTimer += 600.0f / 60.0f;
						}
					}
				}
			}
		}

		private float eliteRecoveryTimer { get; set; }

		// 現在ダメージ状態か
		protected bool isDamage() => isState( State.Damage );

		// 攻撃が当たった時
		protected override void onAttackHit( CollisionContoller.DamageData damage, CollisionData parameter, GameModel attackOwner )
		{
			if( table != null && param != null )
			{
				// Damage is the table's attack for this level times the collider's base damage
				// times attackRate.
				damage.damage = table.getEnemyAttack( level ) * parameter.BaseDamage * attackRate;
			}
			base.onAttackHit( damage, parameter, attackOwner );
		}

		// 何かダメージを受けた時
		protected virtual void setDamageState()
		{
			setState( State.Damage );
		}

		// ダメージを受けた時
		protected override void onDamageHit( CollisionContoller.DamageData data, GameModel owner, int partsID )
		{
			// Pets take no damage.
			if( isPet )
			{
				return;
			}

			// 戦闘システムマネージャーに通知
			Singleton<EnemyManager>.Instance.lastHitEnemy = this;
			Singleton<EnemyManager>.Instance.lastHitHP = hpRate;

			// ダメージ中にダメージステートになるとダメージが消えない
			if( isDamage() )
			{
				// A hit during stagger deals no DP damage, so stagger cannot be chained.
				data.dpDamage = 0.0f;
			}

			base.onDamageHit( data, owner, partsID );

			if( !isTempStatus(CharacterTempStatus.NoBadStatus) )
            {
				// Element status is applied from the hit data and again from the collider's
				// attributes, each scaled by this enemy's per-element rate.
				if( data.element == BadStatus.Fire )
				{
					addBadStatus( BadStatus.Fire, data.elementDmg * param.ElementRateFire );
				}
				else if( data.element == BadStatus.Ice )
				{
					addBadStatus( BadStatus.Ice, data.elementDmg * param.ElementRateIce );
				}
				else if( data.element == BadStatus.Thunder )
				{
					addBadStatus( BadStatus.Thunder, data.elementDmg * param.ElementRateThunder );
				}

				if( data.coll.hasAttribute( CollisionData.Attribute.Fire ) )
				{
					addBadStatus( BadStatus.Fire, data.coll.ElementDamage * param.ElementRateFire );
				}
				else if( data.coll.hasAttribute( CollisionData.Attribute.Ice ) )
				{
					addBadStatus( BadStatus.Ice, data.coll.ElementDamage * param.ElementRateIce );
				}
				else if( data.coll.hasAttribute( CollisionData.Attribute.Thunder ) )
				{
					addBadStatus( BadStatus.Thunder, data.coll.ElementDamage * param.ElementRateThunder );
				}
			}

			setDamageEffect( data );

			if( !isDead )
			{
				// ノックバック
				if( data.knockBack > 0.0f )
				{
					var knockBack = data.knockBack;
					knockBackVec.x = data.damageDirection.cos() * knockBack;
					knockBackVec.y = data.damageDirection.sin() * knockBack;
				}
				else
				{
					knockBackVec = Vector3.zero;
				}

				// ノックバックを追加
				if( dp <= 0.0f )
				{
					setDamageState();
					resetDP();
				}
				// 体重軽い場合
				else if( param.DefaultWeight <= 100.0f && !isTempStatus( CharacterTempStatus.NoKnockBack ) )
				{
					addTempStatus( CharacterTempStatus.SmallKnockBack );
				}
			}

			if( isDead )
            {
				// Kills give the most bullet time; a damaging hit gives 2 only when the attacker
				// is the Player, otherwise 0.
				app.manager.GameManager.player.addBulletTime( 10.0f );
			}
            else if ( data.damageI > 0 )
            {
				if( data.attackObject is Player ) app.manager.GameManager.player.addBulletTime( 2.0f );
				else app.manager.GameManager.player.addBulletTime( 0.0f );
			}
			
			// 発見状態にする
			if( owner.category == GameModel.Category.Player )
			{
				// Being hit by the player wakes a searching enemy; Lost is left as is.
				if( searchState == SearchState.Search )
				{
					searchState = SearchState.Find;
				}
			}
		}

		public void forceFind() => searchState = SearchState.Find;

		// 移動後更新
		protected override void LateUpdate()
		{
			if( isTempStatus( CharacterTempStatus.SmallKnockBack ) )
			{
				// The small push is a quarter of the knockback vector, skipped when the parameter
				// flags no knockback.
				if ( !param.isFlag( EnemyParameterResource.Flag.NoKnockBack ) )
                {
					move( knockBackVec.x * 0.25f, knockBackVec.y * 0.25f );
				}
			}

			base.LateUpdate();

			if( healTimer > 0.0f )
			{
				// r runs from 1 down to 0 as the timer falls, driving the white-to-green tint.
				var r = healTimer / HealTimerMax;
				setColor( Color.Lerp( Color.white, Color.green, r.pi() ) );
				healTimer -= deltaTime;
			}
		}

		// 死亡エフェクト
		protected void requestDieEffect()
		{
			Singleton<GameManager>.Instance.setDieEffect( position );
			Singleton<SEManager>.Instance.RequestSE( SEManager.SEType.EnemyDie );
		}


		protected override void OnDestroy()
		{
			// Also set in onDie; OnDestroy covers enemies removed without dying.
			if( hasKey && Singleton<GameManager>.Instance != null )
			{
				Singleton<GameManager>.Instance.hasExitKey = true;
			}
			base.OnDestroy();
		}

		// 死亡した時
		protected override void onDie( GameModel owner )
		{
			base.onDie( owner );

			if ( hasKey )
            {
				Singleton<GameManager>.Instance.pushBattleLog( TextManager.getText( TextManager.Category.System2, 5 ) );
				Singleton<GameManager>.Instance.hasExitKey = true;
			}

			// Experience, and one pet experience point, are only given when the killer is in the
			// Player category.
			if( owner != null && owner.category == GameModel.Category.Player )
			{
				// 以下、経験値とアイテムのドロップ
				app.manager.GameManager.player.addExp( ( int )( table.getEnemyExp( level ) * param.ExpRate ) );
				if( Singleton<SystemManager>.Instance.pet != null )
				{
					Singleton<SystemManager>.Instance.pet.addExp( 1 );
				}
			}

			// 倒した敵の種類をカウント
			switch( EType )
			{
				case EnemyType.Normal:
					GameManager.inventory.killCount++;
					break;
				case EnemyType.Strong:
					GameManager.inventory.sEnemykillCount++;
					break;
				case EnemyType.Boss:
					GameManager.inventory.bosskillCount++;
					break;
			}

			if ( !Singleton<SystemManager>.Instance.isTutorial )
            {
				Singleton<SystemManager>.Instance.achievement.addKillCount();
			}

			// 条件を満たしているなら、次のアニメーションまで呼ばない
			if( autoDieDisabled ) return;

			requestDieEffect();
			// No drops in the tutorial or the arena.
			if( !Singleton<SystemManager>.Instance.isTutorial && Singleton<GameManager>.Instance.Mode != GameManager.GameMode.Arena )
			{
				onItemDrop();
			}
		}

		protected void dropBossTreasure()
		{
			// ボスを倒した時のドロップをセット
			var position = Singleton<GameManager>.Instance.bosstreasurePosition;

			TreasureBox item;
			// Floor 1 or below, except on Expert, always gives a BossUncommon box; deeper floors
			// give Rare with a 10% chance, else Uncommon.
			if( GameManager.floor <= 1 && Singleton<SystemManager>.Instance.setting.difficulty != GameDef.Difficulty.Expert )
			{
				// The box spawns offset by 2 blocks on x and -1 block on y from the boss treasure
				// position.
				item = UnityEngine.Object.Instantiate( Singleton<GameManager>.Instance.TreasureBoxPrefab,
					position + new Vector3( 2.0f.block(), -1.0f.block(), 0.0f ),
					Quaternion.identity,
					GameManager.temp
				).GetComponent<TreasureBox>();
				item.setType( TreasureBox.TreasureType.BossUncommon );
				item.randomSeed = AppRandom.freeRandom.Next();

				addBossUniqueDrop( item );
			}
			else
            {
				item = UnityEngine.Object.Instantiate( Singleton<GameManager>.Instance.TreasureBoxPrefab,
					position + new Vector3( 2.0f.block(), -1.0f.block(), 0.0f ),
					Quaternion.identity,
					GameManager.temp
				).GetComponent<TreasureBox>();
				if( AppRandom.check( AppRandom.freeRandom, 0.1f ) )
                {
					item.setType( TreasureBox.TreasureType.Rare );
				}
				else
                {
					item.setType( TreasureBox.TreasureType.Uncommon );
				}
				item.randomSeed = AppRandom.freeRandom.Next();

				addBossUniqueDrop( item );
			}
		}

		private void addBossUniqueDrop( TreasureBox tbox )
		{
			// ボスレア宝箱用のドロップ
			var index = ( int )Singleton<SystemManager>.Instance.setting.difficulty;
			// The difficulty value indexes UniqueDrop; a short array falls back to its last entry,
			// and an empty one leaves no unique drop.
			if( index < param.UniqueDrop.Length )
			{
				tbox.uniqueDrop = param.UniqueDrop[index];
			}
			else
			{
				if( param.UniqueDrop.Length != 0 )
				{
					Debug.LogWarning( "固有ドロップの数が不正です" );
					tbox.uniqueDrop = param.UniqueDrop[param.UniqueDrop.Length - 1];
				}
				else
				{
					Debug.LogWarning( "固有ドロップが存在しません" );
				}
			}
		}

		protected float attackTimer { get; set; }

		// 思考状態をリセットする
		protected void resetState()
		{
			setState( State.Wait );
			// Resetting the timer makes attack timing start over from Wait.
			attackTimer = 0.0f;
		}


		protected virtual void onItemDrop()
        {
			var drop = new List<DropData>();
			// ドロップアイテムを決める
			GameManager.table.generateTreasureEnemy(
				drop,
				level,
				randomSeed,
				Singleton<GameManager>.Instance.dropLevel,
				param.UniqueDrop,
				isElite, // エリートならオーブを確定でドロップ
				InventoryManager.inventory.orbDropRate
			);

			// ドロップ位置を敵の位置がタイルの場合は移動させる
			Vector3 dropPosition = position;
			// Drops are moved when the enemy stands on a Grid tile or has no controller.
			if ( astar == null || astar.getColliderType2( dropPosition ) == Tile.ColliderType.Grid )
			{
				// 失敗する場合はプレイヤーの方向に探す

				StageGenerator generator = Singleton<GameManager>.Instance.stagegenerator;
				if( generator != null )
				{
					Vector3 diff = playerPosition - dropPosition;
					Vector3 dir = diff.normalized;
					// Tries five evenly spaced points toward the player, e.g. 100 units away
					// checks 20, 40, 60, 80 and 100; the first non-Grid point wins, else the drop
					// stays put.
					float distance = diff.magnitudeXY() / 5.0f;
					for ( int i = 0 ; i < 5 ; ++i )
					{
						var searchPosition = position + ( ( i + 1 ) * distance ) * ( dir );
						var searchAster = generator.getAster( searchPosition );

						if (searchAster != null && searchAster.getColliderType2( searchPosition ) != Tile.ColliderType.Grid)
						{
							dropPosition = searchPosition;
							break;
						}
					}
				}
			}

			// ドロップをセット
			foreach ( var item in drop )
			{
				// PickupMode.None here, unlike the pet drops.
				item.drop( dropPosition, DropItem.PickupMode.None );
			}
		}

		protected void setHoming( float angle = Mathf.PI / 2.0f )
		{
			// Turns moveDirection toward the player through angleTowards with the given angle, a
			// quarter turn by default.
			moveDirection = moveDirection.angleTowards( getPlayerDirection(), angle );
		}

		protected override void updateThink()
		{
			State state = getStateEnum();
			switch( state )
			{
				case State.Damage:
					{
						// The damage state returns to Wait when its timing ends and bypasses the
						// base think for that frame.
						if( isStateFinished )
						{
							setState( State.Wait );
						}
					}
					return;
			}

			base.updateThink();
		}

		protected void setAttackDirection()
        {
			var dir = playerPosition - position;
			moveDirection = Mathf.Atan2( dir.y, dir.x );
        }

		private void OnDrawGizmosSelected()
        {
			// Editor-only aid: marks each stored path point with a red sphere of radius 5 when
			// selected.
			if( pathContainer != null && pathContainer.Count > 0 )
            {
				foreach( var p in pathContainer )
                {
					Gizmos.color = Color.red;
					Gizmos.DrawSphere( p, 5.0f );
				}
			}
		}

		private void OnDrawGizmos()
        {
        }

		// 逃げる
		protected bool setEscape( int state )
		{
			AStarController.Direction dir = AStarController.Direction.None;
			// Builds direction flags pointing away from the player on both axes.
			if( position.x > playerPosition.x )
			{
				dir |= AStarController.Direction.Right;
			}
			else
			{
				dir |= AStarController.Direction.Left;
			}
			if( position.y > playerPosition.y )
			{
				dir |= AStarController.Direction.Up;
			}
			else
			{
				dir |= AStarController.Direction.Down;
			}

			// Null when there is no stage generator or no suitable room, so the method returns
			// false and leaves the state unchanged.
			var escapeRoom = Singleton<GameManager>.Instance.stagegenerator?.getEscapeRoom( currentRoom, GameManager.player.currentRoom, dir );
			if( escapeRoom != null )
			{
				targetPos = escapeRoom.safeArea.random( AppRandom.freeRandom );
				setState( state );
				return true;
			}
            else
            {
				return false;
			}
		}

		// ターゲットの方を向く
		protected void setTargetDirection()
        {
			moveDirection = (
				playerPosition - position
			).radZ();
		}

		// -------- 索敵機能 --------------

		protected enum SearchState
		{
			/// <summary>
			/// Search: not yet noticed; Find: chasing; Lost: out of range but still counted as
			/// noticed until lostTimer expires.
			/// </summary>
			Search,
			Find,
			Lost,
		}

		protected SearchState searchState { get; set; }

		/// <summary>
		/// Compares rooms by reference, so a null room on both sides also counts as the same area.
		/// </summary>
		private bool isSameArea => currentRoom == GameManager.player.currentRoom;

		private float lostTimer { get; set; }

		protected bool isFind => searchState == SearchState.Find || searchState == SearchState.Lost;

		private void updateSearch()
        {
			if( param == null ) return;
			if( isPet )
			{
				// Pets are always in Find so their found-dependent logic keeps running.
				searchState = SearchState.Find;
				return;
			}

			switch( searchState )
            {
				case SearchState.Search:
					{
						// Noticing needs both distance within SearchRange blocks and the same
						// room.
						if( playerPosition.lengthXYSq( position ) <= param.SearchRange.block().sq() && isSameArea )
						{
							searchState = SearchState.Find;
						}
					}
					break;
				case SearchState.Find:
					{
						if( playerPosition.lengthXYSq( position ) >= param.LostRange.block().sq() )
						{
							searchState = SearchState.Lost;
						}
						// The lost timer only accumulates while in Lost, so each loss starts from
						// zero.
						lostTimer = 0.0f;
					}
					break;
				case SearchState.Lost:
					{
						// Re-finding from Lost needs only the distance, not the same room.
						if( playerPosition.lengthXYSq( position ) <= param.SearchRange.block().sq() )
						{
							searchState = SearchState.Find;
						}
						else
						{
							lostTimer += deltaTime;
							if( lostTimer >= param.LostTimer )
							{
								lostTimer = 0.0f;
								searchState = SearchState.Search;
							}
						}
					}
					break;
			}
		}

		protected void finishBossDie()
		{
			// DieEnd makes the next Update destroy the object; the treasure is spawned first,
			// here.
			addStatus( CharacterStatus.DieEnd );
			dropBossTreasure();
		}
	}
}
