/*
 * Runs an ice boss as a state machine built in Awake. Each EIState gets a chain of animations,
 * timed sequences, sounds, collision requests and bullet spawns, and most states return to Wait
 * when their think-finished event fires. In Wait, and while running, think() advances a think
 * timer. When the think table becomes thinkable it dispatches an attack state picked from weighted
 * random tables by level and player distance; otherwise a distant player sends the boss into Run.
 * LateUpdate feeds the player distance into the think table every frame. Bullets come from four
 * object pools created in Awake. The ice ball is held in iceBall from AttackDStart until AttackD
 * launches it.
 */
using System;
using UnityEngine;
using app.gamemodel.action;
using app.character.action;
using app.manager;
using app.ice.action;
using DG.Tweening;
using app.enemy.action;
using app.bullet;
using UniRx;
using Sequence = app.gamemodel.action.Sequence;
using Chase = app.enemy.action.Chase;

namespace app
{
	public class EnemyIce : Enemy
	{
		[SerializeField] Bullet IciclesBullet;
		[SerializeField] BulletIceBall IceBall;
		[SerializeField] Bullet IceBallMini;
		[SerializeField] Bullet IceBarrier;
		[SerializeField] Vector3[] BarrierPositions0;
		[SerializeField] Vector3[] BarrierPositions1;
		[SerializeField] Transform HandL;

		/// <summary>
		/// Holds the ball made in AttackDStart until launchIceBall releases it or deleteIceBall
		/// kills it; null means no ball is held.
		/// </summary>
		private BulletIceBall iceBall {get;set;}
		/// <summary>
		/// Used as the spawn point in createIceBall and as the aim origin in launchIceBall.
		/// </summary>
		public Vector3 handLPosition{get{return HandL.position;}}

		private ObjectPool iciclesPool {get;set;}
		private ObjectPool iceBallPool {get;set;}
		private ObjectPool iceBallMiniPool {get;set;}
		private ObjectPool iceBarrierPool {get;set;}

		/// <summary>
		/// Values are cast to int and used as state IDs in createState and app.think.State; Wait is
		/// pinned to 0.
		/// </summary>
		private enum EIState
		{
			Wait=0,
			Damage,
			Run,
			AttackBCombo_1,
			AttackBCombo_2,
			AttackBCombo_3,
			AttackAStart,
			AttackA,
			AttackAEnd,
			AttackBStart,
			AttackB,
			AttackBEnd,
			AttackCStart,
			AttackC,
			AttackDStart,
			AttackD,
			AttackE_0,
			AttackE_1,
			Die,

		}

		/// <summary>
		/// Number of stomps left in the current AttackB combo; set to 1, 2 or 3 by the combo states
		/// and decremented once per AttackBEnd.
		/// </summary>
		private int comboCount{get;set;}

		/// <summary>
		/// Called when AttackBEnd finishes. Starting from 3, the count goes 2 (stomp again), then 1
		/// (stomp again), then 0 (Wait), so a combo state gives that many stomps in total.
		/// </summary>
		private void checkCombo()
		{
			comboCount--;
			if (comboCount <= 0)
			{
				gotoWait();
			} else
			{
				setState(EIState.AttackBStart);
			}
		}

		/// <summary>
		/// Runs on entering Wait: syncs the table level with getThinkLevel and sets the think timer
		/// to 45 at level 2 (0 on VeryHard), else 60.
		/// </summary>
		private void setupWait()
		{
			int level = getThinkLevel();
			thinkTable.level = level;
			if (level == 2)
			{
				if (isVeryHard)
				{
					thinkTable.setThinkTimer(0f);
				} else
				{
					thinkTable.setThinkTimer(45f);
				}
			}else
			{
				thinkTable.setThinkTimer(60f);
			}
		}

		private void gotoWait()
		{
			setState(State.Wait);
		}

		private void createIcicleBullets()
		{
			// Spawn point is 64 units off the boss position on x: +64 when localScale.x is
			// negative, -64 otherwise.
			var offset = new Vector3((transform.localScale.x < 0) ? 1.0f*32 * 2 : -1.0f* 32 * 2, 0, 0) + this.position;
			// Six icicles spread evenly: r = 0, π/3, 2π/3 … 5π/3. Rotation and move direction are
			// set equal, so each sprite points the way it travels.
			for (var i = 0; i < 6; ++i)
			{
				var r = 2 * Mathf.PI * ((float)(i) / 6f);
				var bullet = iciclesPool.request<Bullet>(GameManager.temp);
				bullet.rotationZ = bullet.moveDirection = r;
				bullet.level = level;
				bullet.owner = this;
				bullet.transform.position = offset;
				bullet.baseAttack = attackRate;
			}
		}

		private void createBarrier(Vector3 v)
		{
			var bullet = iceBarrierPool.request<Bullet>(GameManager.temp);
			bullet.level = level;
			bullet.owner = this;
			// Every barrier starts 32 units above the centre of gravity and receives its own
			// target position v.
			bullet.transform.position = cog + new Vector3(0f, 32f, 0f);
			bullet.targetPos = v;
			bullet.baseAttack = attackRate;
		}

		protected override void Awake()
		{
			base.Awake();

			noUseAstar = true;
			iciclesPool = new ObjectPool(IciclesBullet, GameManager.temp);
			iceBallPool = new ObjectPool(IceBall, GameManager.temp);
			iceBallMiniPool = new ObjectPool(IceBallMini, GameManager.temp);
			iceBarrierPool = new ObjectPool(IceBarrier, GameManager.temp);

			// 32 * 0.75 = 24.
			cogOffset = 1.0f * 32 * 0.75f; //24.0f;
			// Boss level is read once here and copied into every bullet this enemy spawns.
			level = SystemManager.Instance.bossLevel;
			scaleFlipMode = ScaleFlipMode.Y;

			autoDieDisabled = true;

			// The state list must exist before any createState call. isVeryHard is read while
			// these states are built, so the waits, tackle speed and think weights follow the
			// difficulty set at Awake time.
			createStateList<EIState>(-1);

			//---------------------------------------------------------
			// 待機
			//---------------------------------------------------------
			createState((int)EIState.Wait)
				.addSetupEvent(setupWait)
				.add(new PlayAnimation((int)AnimationHashes.Wait) { noAutoFinish = true })
				.addThinkEvent(updateWait);

			//---------------------------------------------------------
			// ダメージ
			//---------------------------------------------------------
			var damageSeq = new Sequence()
				.add(new PlayAnimation(Animator.StringToHash("DamageStart")))
				.add(new PlayAnimation(Animator.StringToHash("DamageLoop")))
				.wait(isVeryHard ? 0f : 60f)
				.add(new PlayAnimation(Animator.StringToHash("DamageEnd")))
				;
			// The loop holds for 60 before DamageEnd, or 0 on VeryHard. Once the sequence ends, DP
			// is reset before returning to Wait.
			createState((int)EIState.Damage)
				.add(damageSeq)
				.addThinkFinishedEvent(() =>
				{
					resetDP();
					gotoWait();
				})
				;

			//---------------------------------------------------------
			// 走り
			//---------------------------------------------------------
			createState((int)EIState.Run)
				.addSetupEvent(updateRun)
				.addThinkEvent(updateRun)
				.add(new RequestCameraShake(PetChaseRange, 0.2f) { always = true })
				.add(new RequestCommonSE(SESheetType.GameCommon, 3) { loopTimer = 24, always = true })
				.add(new Chase((AnimationHashes.Run, AnimationHashes.Run, AnimationHashes.Run), Extentions.block(param.ChaseRange)) { singleAnimation = true })
				.addThinkFinishedEvent(gotoWait);

			//---------------------------------------------------------
			// 死亡
			//---------------------------------------------------------
			createState((int)EIState.Die)
				.add(new PlayAnimation(AnimationHashes.Die))
				.add(new Timer(120f))
				.addThinkFinishedEvent(finishBossDie)
				;

			//---------------------------------------------------------
			// 攻撃A：先制技 - つらら
			//---------------------------------------------------------
			createState((int)EIState.AttackAStart)  //攻撃A
				.addSetupEvent(setupTargetDirection)
				.add(new PlayAnimation(AnimationHashes.AttackAStart))
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.addThinkFinishedEvent(() => setState(EIState.AttackA))
				;
			// Twenty after AttackA begins, the collision, sound and shake fire together with the
			// icicle ring.
			var attackA = new Sequence()
				.wait(20f)
				.add(new RequestCollision(1))
				.add(new RequestCommonSE(SESheetType.GameCommon, 1))
				.add(new RequestCameraShake(2.5f, 0.2f))
				.add(createIcicleBullets);
			createState((int)EIState.AttackA)
				.addSetupEvent(setupTargetDirection)
				.add(new PlayAnimation(AnimationHashes.AttackA))
				.add(new AddTempStatus(CharacterTempStatus.Attack))
				.add(attackA)
				.addThinkFinishedEvent(gotoWait);

			//---------------------------------------------------------
			// 攻撃B：踏みつけ
			//---------------------------------------------------------
			createState((int)EIState.AttackBCombo_1)  //攻撃B-1
				.addSetupEvent(() =>
				{
					// Each combo state only sets comboCount; Endless keeps the state from
					// finishing on its own, and the first think tick moves to AttackBStart.
					comboCount = 1;
				})
				.add(new Endless())
				.addThinkEvent(() => setState(EIState.AttackBStart))
				;
			createState((int)EIState.AttackBCombo_2)  //攻撃B-2
				.addSetupEvent(() => comboCount = 2)
				.add(new Endless())
				.addThinkEvent(() => setState(EIState.AttackBStart));

			createState((int)EIState.AttackBCombo_3)  //攻撃B-3
				.addSetupEvent(() => comboCount = 3)
				.add(new Endless())
				.addThinkEvent(() => setState(EIState.AttackBStart));

			//---------------------------------------------------------
			// 攻撃B AttackBStart
			//---------------------------------------------------------
			createState((int)EIState.AttackBStart)
				.addSetupEvent(setupTargetDirection)
				.add(new PlayAnimation(AnimationHashes.AttackBStart))
				.wait( isVeryHard ? 0f : 60f)
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.addThinkFinishedEvent(() => setState(EIState.AttackB))
			;
			// 攻撃B AttackB
			createState((int)EIState.AttackB)
				.addSetupEvent(setupTargetDirection)
				.add(new RequestCameraShake(2.5f, 0.2f))
				.add(new PlayAnimation(AnimationHashes.AttackB))
				.add(new AddTempStatus(CharacterTempStatus.Attack))
				.add(new RequestCollision(2){ always = true })
				.add(new RequestCommonSE(SESheetType.GameCommon, 2))
				.add(new Tackle( isVeryHard ? 12f : 4f ) { always = true })
				.wait(20f)
				.addThinkFinishedEvent(() => setState(EIState.AttackBEnd))
			;
			//攻撃B AttackBEnd
			createState((int)EIState.AttackBEnd)
				.add(new PlayAnimation(AnimationHashes.AttackBEnd))
				.addThinkFinishedEvent(checkCombo)
			;

			//---------------------------------------------------------
			// 攻撃C：すくい上げ AttackC
			//---------------------------------------------------------
			createState((int)EIState.AttackCStart)
				.add(new PlayAnimation(AnimationHashes.AttackCStart))
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.wait(45f)
				.addThinkFinishedEvent(() => setState(EIState.AttackC))
			;
			// Ten after AttackC starts, three effects, a shake, a sound and collision 3 are
			// requested in one step.
			var attackC = new Sequence()
				.wait(10f)
				.add(new RequestEffect(1))
				.add(new RequestEffect(2))
				.add(new RequestEffect(3))
				.add(new RequestCameraShake(2.5f, 0.2f))
				.add(new RequestCommonSE(SESheetType.GameCommon, 1))
				.add(new RequestCollision(3))
				;
			createState((int)EIState.AttackC)
				.add(attackC)
				.add(new PlayAnimation(AnimationHashes.AttackC))
				.add(new AddTempStatus(CharacterTempStatus.Attack))
				.addThinkFinishedEvent(gotoWait);

			//---------------------------------------------------------
			// 攻撃D：遠距離攻撃 - Throw Ice Ball
			//---------------------------------------------------------
			createState((int)EIState.AttackDStart)
				.addSetupEvent(setupTargetDirection)
				.add(new Sequence()
					.wait(30f)
					.add( new RequestEffect(0) )
					.add( new RequestCommonSE(SESheetType.Boss, 2) )
					.add(createIceBall))
				.add(new PlayAnimation(AnimationHashes.AttackDStart))
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.addThinkFinishedEvent(() => setState(EIState.AttackD))
				;
			// Launches the ball created in AttackDStart after a wait of 20. If no ball is held,
			// launchIceBall does nothing.
			createState((int)EIState.AttackD)
				.addSetupEvent(setupTargetDirection)
				.add(new Sequence()
					.wait(20f)
					.add(new RequestCommonSE(SESheetType.GameCommon, 2))
					.add(launchIceBall) )
				.add(new PlayAnimation(AnimationHashes.AttackD))
				.add(new AddTempStatus(CharacterTempStatus.Attack))
				.addThinkFinishedEvent(gotoWait)
				;

			//---------------------------------------------------------
			// 攻撃E：防壁展開 - Ice Barrier
			//---------------------------------------------------------
			createBarrierAction(EIState.AttackE_0, BarrierPositions0);
			// The two barrier variants differ only in their position arrays; at level 2 the think
			// tables give both the same weight of 5.
			createBarrierAction(EIState.AttackE_1, BarrierPositions1);

			//---------------------------------------------------------
			// 思考
			//---------------------------------------------------------
			setupThink();
		}

		/// <summary>
		/// Each position adds another 20 of wait before its barrier, so three positions spawn at
		/// 20, 40 and 60. The lambda captures the foreach variable, which is a fresh variable per
		/// iteration in C#, so each barrier gets its own position.
		/// </summary>
		private void createBarrierAction(EIState stateID, Vector3[] array)
		{
			var sp = new Sequence();
			foreach (var pos in array)
			{
				sp.wait(20f).add( ()=>
				{
					createBarrier(pos);
				});
			}
			createState((int)stateID)
				.add(sp)
				.add(new RequestCommonSE(SESheetType.GameCommon, 7))
				.add(new RequestEffect(4, true))
				.add(new PlayAnimation(AnimationHashes.AttackE))
				.add(new AddTempStatus(CharacterTempStatus.Attack))
				.addThinkFinishedEvent(gotoWait)
				;
		}

		/// <summary>
		/// After the base handling, a death sound repeats every 300 ms; AddTo ties the subscription
		/// to this GameObject's lifetime. The boss enters Die, linked sprites fade to fully
		/// transparent over 120, and the boss achievement is set.
		/// </summary>
		protected override void onDie(GameModel owner)
		{
			base.onDie(owner);

			requestEffect(5, 0f, false, true);

			Observable.Interval(TimeSpan.FromMilliseconds(300))
				.Subscribe(_ =>
				{
					SEManager.Instance.RequestSE(SESheetType.GameCommon, 10 );
				})
				.AddTo(this.gameObject);
			
			setState(EIState.Die);

			foreach( var sp in LinkedSprites)
			{
				sp.DOColor(new Color(0, 0, 0, 0), 120f);
			}

			SystemManager.Instance.achievement.setAchievement(Achievement.Flag.IceCaveBoss);
		}

		/// <summary>
		/// Used as both setup and think event of Run: retargets the player every tick and still
		/// runs think, so an attack can cut the chase short.
		/// </summary>
		private void updateRun()
		{
			targetPos = playerPosition;
			think();
		}

		/// <summary>
		/// Only when think dispatched nothing does distance matter. Run starts beyond ChaseRange +
		/// 0.5 blocks, half a block past the range Chase is given in Run.
		/// </summary>
		private void updateWait()
		{
			if ( !think())
			{
				if (getPlayerDistance() > Extentions.block(param.ChaseRange + 0.5f))
				{
					setState(State.Run);
					return;
				}
			}
		}

		/// <summary>
		/// Returns true when an attack was dispatched. setAttackDirection runs before execute so
		/// the chosen state starts from the current facing.
		/// </summary>
		private bool think()
		{
			thinkTable.updateThinkTimer(deltaTime);
			if (thinkTable.isThinkable)
			{
				setAttackDirection();

				thinkTable.execute();
				return true;
			}
			return false;
		}


		private bool isVeryHard
		{
			get
			{
				return SystemManager.Instance.setting.difficulty == GameDef.Difficulty.VeryHard;
			}
		}


		/// <summary>
		/// On VeryHard the boss gets 1200 DP, double HP and attackRate 2, which each bullet copies
		/// into baseAttack.
		/// </summary>
		protected override void start()
		{
			base.start();
			requestShadow();
			shadow.setBaseSize(48f);
			shadow.setSize(1);

			setState(EIState.Wait);

			if (isVeryHard)
			{
				initializeDP(1200);
				initializeHP(maxHP *2);
				attackRate = 2;
			}
		}
		/// <summary>
		/// Created by setupThink at the end of Awake; LateUpdate uses it with no null check.
		/// </summary>
		private app.think.Manager thinkTable {get;set;}

		private void setupThink()
		{
			thinkTable = new app.think.Manager(this);

			// States in one attack family share the first timer argument: both combo lengths use 1
			// for the stomp, and both barrier variants use 4.
			app.think.State
				s1 = new app.think.State((int)EIState.AttackAStart).timer(0, 300f),
				s2 = new app.think.State((int)EIState.AttackBCombo_1).timer(1, 300f),
				s3 = new app.think.State((int)EIState.AttackBCombo_2).timer(1, 450f),
				s4 = new app.think.State((int)EIState.AttackBCombo_3).timer(1, 600f),
				s5 = new app.think.State((int)EIState.AttackCStart).timer(2, 300f),		//攻撃C 近接攻撃１
				s6 = new app.think.State((int)EIState.AttackDStart).timer(3, 300f),		//攻撃D 遠距離攻撃
				s7 = new app.think.State((int)EIState.AttackE_0).timer(4, 300f),		//攻撃E 防壁展開
				s8 = new app.think.State((int)EIState.AttackE_1).timer(4, 300f)		//攻撃E 防壁展開
				;

			// For each level 0–2 there is a table restricted to player distance ≥ 2 blocks, and
			// one without that filter that adds the close attack s5 (weight 0 on VeryHard).
			// Example: level 1 far weights are s1 5, s3 10, s6 10, a total of 25.
			app.think.Random
				l1_1 = new app.think.Random()
					.level<app.think.Random>(0)
					.distance<app.think.Random>(x => x >= Extentions.block(2))
					.add(s1, 10) //遠いとき
					.add(s2, 10),
				l1_2 = new app.think.Random()
					.level<app.think.Random>(0)
					.add(s1, 10)
					.add(s2, 10)
					.add(s5, isVeryHard ? 0f : 10), //近いとき

				l2_1 = new app.think.Random()
					.level<app.think.Random>(1)
					.distance<app.think.Random>(x => x >= Extentions.block(2))
					.add(s1, 5)
					.add(s3, 10)
					.add(s6, 10),
				l2_2 = new app.think.Random()
					.level<app.think.Random>(1)
					.add(s1, 5)
					.add(s3, 10)
					.add(s5, isVeryHard ? 0f : 10)
					.add(s6, 10),

				l3_1 = new app.think.Random()
					.level<app.think.Random>(2)
					.distance<app.think.Random>(x => x >= Extentions.block(2))
					.add(s1, 10)
					.add(s4, 10)
					.add(s6, 10)
					.add(s7, 5)
					.add(s8, 5),
				l3_2 = new app.think.Random()
					.level<app.think.Random>(2)
					.add(s1, 10)
					.add(s4, 10)
					.add(s5, isVeryHard ? 0f : 10)
					.add(s6, 10)
					.add(s7, 5)
					.add(s8, 5);

			// Chains the tables level by level, with the distance-filtered table ahead of the
			// unfiltered one at each level.
			l1_1
				.next(l1_2)
				.next(l2_1)
				.next(l2_2)
				.next(l3_1)
				.next(l3_2)
				;
			thinkTable.add(l1_1);
		}

		/// <summary>
		/// Any held ball is killed once the state is neither AttackDStart nor AttackD, so an
		/// interrupted throw such as Damage leaves no ball in hand.
		/// </summary>
		protected override void Update()
		{
			base.Update();

			if (!isState(EIState.AttackD) && !isState(EIState.AttackDStart))
			{
				deleteIceBall();
			}
		}

		protected override void LateUpdate()
		{
			base.LateUpdate();

			if (shadow != null)
			{
				shadow.transform.position = position;
			}
			// Clears DieEnd every frame once death has been triggered.
			if (isTempStatus(CharacterTempStatus.DieTriggered))
			{
				subStatus(CharacterStatus.DieEnd);
			}
			// XY distance to the player feeds the distance filters in the think tables.
			thinkTable.targetDistance = Vector3Extensions.lengthXY(playerPosition, position);
			thinkTable.update(deltaTime);
		}

		private void createIceBall()
		{
			var bullet = iceBallPool.request<BulletIceBall>(GameManager.temp);
			bullet.level = level;
			bullet.owner = this;
			bullet.enemyIce = this;
			bullet.transform.position = handLPosition;
			bullet.baseAttack = attackRate;
			// Kills any previously held ball before storing the new one, so at most one ball is
			// held.
			deleteIceBall();
			iceBall = bullet;
		}

		/// <summary>
		/// 0.7853982 is π/4, so three mini balls fan out at dir − 45°, dir and dir + 45° from pos.
		/// </summary>
		public void createIceMini(float dir, Vector3 pos)
		{
			createIceMiniCore(dir - 0.7853982f, pos);
			createIceMiniCore(dir                                  , pos);
			createIceMiniCore(dir + 0.7853982f, pos);

		}

		private void createIceMiniCore(float dir, Vector3 pos)
		{
			var bullet = iceBallMiniPool.request<BulletStraight>(GameManager.temp);
			bullet.level = level;
			bullet.owner = this;
			bullet.transform.position = pos;
			bullet.rotationZ = bullet.moveDirection = dir;
			bullet.baseAttack = attackRate;
		}

		private void launchIceBall()
		{
			if (iceBall == null)
			{
				return;
			}

			// d is 0 when the boss faces right and π otherwise. diff is the angle from d to the
			// player's cog seen from the hand, clamped to ±0.625π (±112.5°). Example: facing right
			// with the player straight up gives diff π/2, unclamped. A player straight behind
			// gives a magnitude of π, clamped to 0.625π.
			var n = getDirection2(moveDirection);
			var d = n == Direction2.Right ? 0f : Mathf.PI;
			var diff = FloatExtensions.angleDiff(d,
				FloatExtensions.atan2(GameManager.player.cog - handLPosition));
			diff = FloatExtensions.clamp(diff, -Mathf.PI * 0.625f, Mathf.PI * 0.625f);
			iceBall.launch();
			iceBall.rotationZ = iceBall.moveDirection = d + diff;
			// Releasing the reference keeps Update's deleteIceBall from killing the ball after it
			// has been launched.
			iceBall = null;
		}

		private void deleteIceBall()
		{
			if (iceBall != null)
			{
				iceBall.kill();
				iceBall = null;
			}
		}
	}
}
