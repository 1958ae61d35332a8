/*
 * Drives a boss that opens with a Setup state. There it binds player control while the camera
 * offset eases up two blocks and back, and then it picks attacks from a weighted random think
 * table. Each attack is a Start state, which fires the AttackA animator trigger and waits 40
 * counts, followed by an attack state that spawns pooled bullets. These are homing shots from set
 * points or the hands, beam lines, sine-curve shots, or a cyclone. A shared AttackEnd state then
 * returns to Wait. Difficulty and remaining HP choose the table level and the delay between
 * attacks. On death the boss clears its pools, moves away for 120 counts, and then activates GodB.
 */
using UnityEngine;
using app.manager;
using app.gamemodel;
using app.gamemodel.action;
using app.bullet;
using app.think;
using static app.Character;

namespace app
{
	public class EnemyOldGodA : Enemy
	{
		private enum EOState : int
		{
			Wait = 0,
			Damage,

			AttackAStart_00,
			AttackA_00,
			AttackAStart_01,
			AttackA_01,

			AttackBStart_00,
			AttackB_00,
			AttackBStart_01,
			AttackB_01,

			AttackCStart_00,
			AttackC_00,
			AttackCStart_01,
			AttackC_01,
			AttackCStart_02,
			AttackC_02,
			AttackCStart_03,
			AttackC_03,

			AttackDStart_00,
			AttackD_00,
			AttackDStart_01,
			AttackD_01,

			AttackEStart,
			AttackE,
			AttackEnd,

			Setup,
			Die
		}

		/// <summary>
		/// Animator trigger fired by every Start state to begin the wind-up.
		/// </summary>
		private readonly int AttackAHash = Animator.StringToHash("AttackA");
		private readonly Quaternion q0 = Quaternion.identity;
		private readonly Quaternion q1= Quaternion.Euler(0.0f, 0.0f, -90.0f);
		/// <summary>
		/// Shared by setCameraOffset and resetCameraOffset; it moves between 0 and 1.
		/// </summary>
		private float cameraLerpRate;
		private ObjectPool homingBulletPoolA { get; set; }
		private ObjectPool homingBulletPoolB { get; set; }
		private ObjectPool beamPool { get; set; }
		private ObjectPool sinCurvePool { get; set; }
		private ObjectPool cyclonePool { get; set; }

		[SerializeField]
		private Transform HandL;
		[SerializeField]
		private Transform HandR;
		[SerializeField]
		private Bullet BulletHomingPrefabA;
		[SerializeField]
		private BulletHoming BulletHomingPrefabB;
		[SerializeField]
		private Bullet BulletBeamPrefab;
		[SerializeField]
		private BulletSinCurve BulletSinCurvePrefab;
		[SerializeField]
		private BulletOldGodCyclone BulletCyclonePrefab;
		[SerializeField]
		private Vector3[] HomingBulletPositionsA;
		[SerializeField]
		private Vector3[] HomingBulletPositionsB;
		/// <summary>
		/// Indexed by the LayLineIndex arrays; any index used there must lie within this array.
		/// </summary>
		[SerializeField]
		private Vector3[] LaylinePositions;
		/// <summary>
		/// Each array gives the order in which beams fire, one every 12 counts, for one AttackC
		/// variant.
		/// </summary>
		[SerializeField]
		private int[] LayLineIndexA;
		[SerializeField]
		private int[] LayLineIndexB;
		[SerializeField]
		private int[] LayLineIndexC;
		[SerializeField]
		private int[] LayLineIndexD;
		[SerializeField]
		private EnemyOldGodB GodB;

		/// <summary>
		/// angle is passed through rad() to set the bullet's moveDirection, and amp is scaled by
		/// block into freeParam0.
		/// </summary>
		[System.Serializable]
		private class SinCurveParam
		{
			[SerializeField]
			public float angle = 0;
			[SerializeField]
			public Vector3 position = Vector3.zero;
			[SerializeField]
			public float amp = 1.0f;
		}

		[SerializeField]
		private SinCurveParam[] SinCurvePositionsA;

		[SerializeField]
		private SinCurveParam[] SinCurvePositionsB;

		protected override void Awake()
		{
			base.Awake();

			cogOffset = 36.0f;
			level = SystemManager.Instance.bossLevel;
			autoDieDisabled = true;

			this.createStateList<EOState>(-1);

			createState((int)EOState.Wait)
				.addSetupEvent(setupWait)
				.add(new PlayAnimation(AnimationHashes.Wait))
				.add(new Endless())
				.addThinkEvent(updateWait)
			;

			createState((int)EOState.Damage);
			
			// Each awaiter repeats until its method returns true, so the camera rises, holds for
			// 30 counts, then falls back.
			var s0 = new Sequence()
			.add(new System.Action(() => { GameManager.player.bindControl = true; }), false, false)
			.addAwaiter(setCameraOffset, false)
			.wait(30, false)
			.addAwaiter(resetCameraOffset, false)
			;

			// The finalizer releases the control bind that s0 sets at its start. When the intro
			// finishes, updateWait runs think, which may start an attack directly.
			createState((int)EOState.Setup)
				.add(new PlayAnimation(AnimationHashes.Wait))
				.add(s0)
				.addFinalizer(() => { GameManager.player.bindControl = false; })
				.addThinkFinishedEvent(this.updateWait)
			;

			createHomingTypeA(EOState.AttackAStart_00, EOState.AttackA_00, HomingBulletPositionsA);
			createHomingTypeA(EOState.AttackAStart_01, EOState.AttackA_01, HomingBulletPositionsB);

			createState((int)EOState.AttackEnd)
				.add(new PlayAnimation(AnimationHashes.AttackAEnd))
				.addThinkFinishedEvent(this.gotoWait)
			;

			createHomingTypeB(EOState.AttackBStart_00, EOState.AttackB_00, false);
			createHomingTypeB(EOState.AttackBStart_01, EOState.AttackB_01, true);

			createLaylineAction(EOState.AttackCStart_00, EOState.AttackC_00, LayLineIndexA);
			createLaylineAction(EOState.AttackCStart_01, EOState.AttackC_01, LayLineIndexB);
			createLaylineAction(EOState.AttackCStart_02, EOState.AttackC_02, LayLineIndexC);
			createLaylineAction(EOState.AttackCStart_03, EOState.AttackC_03, LayLineIndexD);

			createSinCurveAction(EOState.AttackDStart_00, EOState.AttackD_00, SinCurvePositionsB);
			createSinCurveAction(EOState.AttackDStart_01, EOState.AttackD_01, SinCurvePositionsA);

			createState((int)EOState.AttackEStart)
				.add(() => { cachedAnimator.SetTrigger(AttackAHash); })
				.wait(40)
				.addThinkFinishedEvent(() => this.setState(EOState.AttackE))
			;
			createState((int)EOState.AttackE)
				.add(new PlayAnimation(AnimationHashes.AttackA))
				.add(createCyclone)
				.wait(60)
				.addThinkFinishedEvent(() => this.setState(EOState.AttackEnd))
			;

			createState((int)EOState.Die)
				.addSetupEvent(startDie)
				.add(new MoveStraight(-300, 120))
				.addThinkFinishedEvent(finishDie)
			;


			setupThink();
		}
		/// <summary>
		/// The rate rises by 0.01 per unit of deltaTime, so at a deltaTime of 1 it reaches 1 after
		/// 100 counts and is clamped there. The vertical offset is block(2) scaled by easeSin of
		/// the rate.
		/// </summary>
		bool setCameraOffset()
		{
			var fin = false;
			cameraLerpRate += 0.01f * deltaTime;
			if (cameraLerpRate >= 1)
			{
				fin = true;
				cameraLerpRate = 1;
			}
			GameManager.gameCamera.targetOffset = new Vector3(0, Extentions.block(2) * Math.easeSin(cameraLerpRate), 0);
			return fin;
		}
		/// <summary>
		/// This falls twice as fast as the rise, about 50 counts at a deltaTime of 1, and is
		/// clamped at 0 so the offset ends at zero.
		/// </summary>
		bool resetCameraOffset()
		{
			var fin = false;
			cameraLerpRate -= 0.02f * deltaTime;
			if (cameraLerpRate <= 0)
			{
				fin = true;
				cameraLerpRate = 0;
			}
			GameManager.gameCamera.targetOffset = new Vector3(0, Extentions.block(2) * Math.easeSin(cameraLerpRate), 0);
			return fin;
		}
		/// <summary>
		/// Runs once the Die move finishes. It flips the move direction, shows GodB and marks death
		/// as complete.
		/// </summary>
		void finishDie()
		{
			moveDirection = Mathf.PI / 2;
			GodB.gameObject.SetActive(true);
			addStatus(CharacterStatus.DieEnd);
		}
		void startDie()
		{
			BgmManager.Instance.stopBGM();
			isNoTerrainHit = true;
			moveDirection = -Mathf.PI / 2;
		}

		/// <summary>
		/// The volley sequence plays a sound and then spawns one homing bullet per entry in list.
		/// </summary>
		void createHomingTypeA(EOState start, EOState attack, Vector3[] list)
		{
			createState((int)start)
				.add(() => { cachedAnimator.SetTrigger(AttackAHash); })
				.wait(40)
				.addThinkFinishedEvent(() => this.setState(attack))
			;
			var sb = new Sequence()
				.add(new RequestCommonSE(3, 15), false)
				.add(() => createHomingBulletA(list), true, false);

			createState((int)attack)
				.add(new PlayAnimation(AnimationHashes.AttackA))
				.add(sb)
				.addThinkFinishedEvent(() => this.setState(EOState.AttackEnd))
			;
		}
		/// <summary>
		/// When isHard is set, a second sound-and-pair volley follows 60 counts after the first, so
		/// two pairs are fired.
		/// </summary>
		void createHomingTypeB(EOState start, EOState attack, bool isHard)
		{
			createState((int)start)
				.add(() => { cachedAnimator.SetTrigger(AttackAHash); })
				.wait(40)
				.addThinkFinishedEvent(() => this.setState(attack))
			;
			var sb = new Sequence()
				.add(new RequestCommonSE(3, 15), false)
				.add(createHomingBulletB, false, false)
				.wait(60, false);
			if (isHard)
			{
				sb.add(new RequestCommonSE(3, 15), false)
					.add(createHomingBulletB, false, false)
					.wait(60, false);
			}

			createState((int)attack)
				.add(new PlayAnimation(AnimationHashes.AttackA))
				.add(sb)
				.addThinkFinishedEvent(() => this.setState(EOState.AttackEnd))
			;
		}
		void createSinCurveAction(EOState start, EOState attack, SinCurveParam[] param)
		{
			createState((int)start)
				.add(() => { cachedAnimator.SetTrigger(AttackAHash); })
				.wait(40)
				.add(new RequestCommonSE(3, 15))
				.addThinkFinishedEvent(() => this.setState(attack))
			;

			createState((int)attack)
				.add(new PlayAnimation(AnimationHashes.AttackA))
				.add(() => createSinCurveBullet(param))
				.wait(60)
				.addThinkFinishedEvent(() => this.setState(EOState.AttackEnd))
			;
		}
		void createLaylineAction(EOState start, EOState attack, int[] index)
		{
			createState((int)start)
				.add(() => { cachedAnimator.SetTrigger(AttackAHash); })
				.wait(40)
				.addThinkFinishedEvent(() => this.setState(attack))
			;

			createState((int)attack)
				.add(new PlayAnimation(AnimationHashes.AttackA))
				.add(createLaylineAction(index))
				.wait(60)
				.addThinkFinishedEvent(() => this.setState(EOState.AttackEnd))
			;
		}

		/// <summary>
		/// The pools are created here, after Awake has built the states. The states reach the pools
		/// only through lambdas, so the pools exist before Setup leads to any attack.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			homingBulletPoolA = new ObjectPool(BulletHomingPrefabA, GameManager.temp);
			homingBulletPoolB = new ObjectPool(BulletHomingPrefabB, GameManager.temp);
			beamPool = new ObjectPool(BulletBeamPrefab, GameManager.temp);
			sinCurvePool = new ObjectPool(BulletSinCurvePrefab, GameManager.temp);
			cyclonePool = new ObjectPool(BulletCyclonePrefab, GameManager.temp);

			this.setState(EOState.Setup);
		}

		/// <summary>
		/// On VeryHard, the DP is set to 1200 and attackRate to 2; initializeBullet copies that
		/// rate to every bullet.
		/// </summary>
		protected override void start()
		{
			base.start();
			requestShadow();
			shadow.setBaseSize(48);
			shadow.setSize(1.0f);
			shadow.setDrawPriority(-3);
			if (isVeryHard)
			{
				initializeDP(1200.0f);
				attackRate = 2;
			}
		}

		bool isVeryHard { get { return SystemManager.Instance.setting.difficulty == GameDef.Difficulty.VeryHard; } }
		/// <summary>
		/// Only the first bullet gets callSE, so a volley plays its sound once however many
		/// positions there are. An empty array spawns nothing.
		/// </summary>
		void createHomingBulletA(Vector3[] pos)
        {
			var flag = true;
			foreach (var p in pos)
			{
				var bul = homingBulletPoolA.request<BulletOldGodHoming>(GameManager.temp);
				initializeBullet(bul);
				bul.transform.position = p;
				if (flag)
				{
					bul.callSE = true;
					flag = false;
				}
			}
		}
		/// <summary>
		/// Two bullets start at the left and right hands, both rotated and moving at -PI/2.
		/// </summary>
		void createHomingBulletB()
		{
            var bul0 = homingBulletPoolB.request<BulletHoming>(GameManager.temp);
            var bul1 = homingBulletPoolB.request<BulletHoming>(GameManager.temp);

            initializeBullet(bul0);
            initializeBullet(bul1);

            bul0.transform.position = HandL.position;
            bul1.transform.position = HandR.position;

            bul0.rotationZ = bul0.moveDirection = -Mathf.PI / 2;
            bul1.rotationZ = bul1.moveDirection = -Mathf.PI / 2;
        }
		/// <summary>
		/// The cyclone always spawns at the fixed point (0, -32, 0).
		/// </summary>
		void createCyclone()
		{
			var bul = cyclonePool.request<BulletOldGodCyclone>(GameManager.temp);
			bul.transform.position = new Vector3(0, -32, 0);
			initializeBullet(bul);
		}
		void createSinCurveBullet(SinCurveParam[] param)
		{
			foreach (var item in param)
			{
				var bul = sinCurvePool.request<BulletSinCurve>(GameManager.temp);
				initializeBullet(bul);
				bul.moveDirection = item.angle.rad();
				bul.transform.position = item.position;
				bul.freeParam0 = Extentions.block(item.amp);
			}
		}
		/// <summary>
		/// Builds the beam sequence once, at Awake. Each beam is followed by a 12-count wait, so a
		/// list of {0, 4} fires beam 0 and then beam 4 twelve counts later.
		/// </summary>
		Sequence createLaylineAction(int[] list)
		{
			var sb = new Sequence();
			foreach (var i in list)
			{
				sb.add(()=>createBeam(i), false, false).wait(12, false);
			}
			return sb;
		}

		/// <summary>
		/// Indexes below 4 give beams with rotation 0 and a width of 11 blocks. Any other index is
		/// rotated to -PI/2 with a width of 6 blocks.
		/// </summary>
		void createBeam(int index)
		{
			var bul = beamPool.request<BulletBeam>(GameManager.temp);
			initializeBullet(bul);
			if (index < 4)
			{
				bul.rotationZ = bul.moveDirection = 0;
				bul.SizeX = Extentions.block(11);
			}
			else
			{
				bul.rotationZ = bul.moveDirection = -Mathf.PI / 2;
				bul.SizeX = Extentions.block(6);
			}
			bul.position = LaylinePositions[index];
		}
		/// <summary>
		/// Every spawned bullet takes its owner, its attack rate and its level from this boss.
		/// </summary>
		void initializeBullet(Bullet bul)
		{
			bul.owner = this;
			bul.baseAttack = attackRate;
			bul.level = level;
		}

		void updateWait()
		{
			think();
		}

		Manager thinkTable { get; set; }
		/// <summary>
		/// Every entry has a weight of 10. l0 holds five attacks and l1 holds six; only l1 contains
		/// the cyclone attack E and the second variants. l0 is linked to l1 through next, and
		/// setupWait chooses between them by setting thinkTable.level.
		/// </summary>
		void setupThink()
		{
			thinkTable = new Manager(this);

			var t0 = new app.think.State((int)EOState.AttackAStart_00).timer(0, 300);
			var t0A = new app.think.State((int)EOState.AttackAStart_01).timer(0, 300);
			var t1 = new app.think.State((int)EOState.AttackBStart_00).timer(1, 300);
			var t1A = new app.think.State((int)EOState.AttackBStart_01).timer(1, 300);
			var t2 = new app.think.State((int)EOState.AttackCStart_00).timer(2, 300);
			var t2A = new app.think.State((int)EOState.AttackCStart_01).timer(2, 300);
			var t2B = new app.think.State((int)EOState.AttackCStart_02).timer(2, 300);
			var t2C = new app.think.State((int)EOState.AttackCStart_03).timer(2, 300);
			var t3 = new app.think.State((int)EOState.AttackDStart_00).timer(3, 300);
			var t3A = new app.think.State((int)EOState.AttackDStart_01).timer(3, 300);
			var t4 = new app.think.State((int)EOState.AttackEStart).timer(4, 300);

			var l0 = new app.think.Random().level<app.think.Random>(0)
				.add(t0, 10)
				.add(t1, 10)
				.add(t2, 10)
				.add(t2A, 10)
				.add(t3, 10);

			var l1 = new app.think.Random()
				.add(t0A, 10)
				.add(t1A, 10)
				.add(t2B, 10)
				.add(t2C, 10)
				.add(t3A, 10)
				.add(t4, 10);

			l0.next(l1);
			thinkTable.add(l0);
			thinkTable.add(l0);
		}

		/// <summary>
		/// For example, on Normal at 60% HP the level is 0 and the think timer is 60. At 40% HP, or
		/// on Hard and above, the level is 1 with a timer of 30. VeryHard uses level 1 with a timer
		/// of 0.
		/// </summary>
		void setupWait()
		{
			//0.5以下で、red
			//hard以上で、red
			var level = hpRate <= 0.5f ? 1 : 0;
			if (SystemManager.Instance.setting.difficulty >= GameDef.Difficulty.Hard)
				level = 1;

			thinkTable.level = level;

			if (isVeryHard)
			{
				thinkTable.setThinkTimer(0f);
			}
			else
			{
				if(level == 1)
					thinkTable.setThinkTimer(30);
				else
					thinkTable.setThinkTimer(60);
			}
		}
		void gotoWait()
		{
			this.setState(EOState.Wait);
		}

		/// <summary>
		/// Ticks the think timer; once it allows thinking, the boss turns toward the player before
		/// the table picks and runs an attack.
		/// </summary>
		bool think()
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

		/// <summary>
		/// The think table updates every frame, whatever the current state.
		/// </summary>
		protected override void Update()
		{
			base.Update();
			thinkTable.update(deltaTime);
		}
		/// <summary>
		/// The shadow is placed after the base LateUpdate so it follows the boss's final position
		/// for the frame.
		/// </summary>
		protected override void LateUpdate()
		{
			base.LateUpdate();
			if (shadow != null)
				shadow.transform.position = position;
		}

		/// <summary>
		/// Death switches to the Die state and then clears every bullet pool, so no shots outlive
		/// the boss.
		/// </summary>
		protected override void onDie(GameModel owner)
		{
			base.onDie(owner);
			this.setState(EOState.Die);

			homingBulletPoolA.disposeAll(false);
			homingBulletPoolB.disposeAll(false);
			beamPool.disposeAll(true);
			sinCurvePool.disposeAll(false);
			cyclonePool.disposeAll(false);
		}
	}
}
