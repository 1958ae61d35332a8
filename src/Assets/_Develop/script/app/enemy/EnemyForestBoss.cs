/*
 * Runs the forest boss as a state machine plus a random think table. Awake sets the boss level,
 * builds object pools for seeds, roots and spikes, and registers one state per FBState used here.
 * Every attack state returns to Wait when it finishes. setupThink then builds three chained think
 * levels. While the boss is in Wait, updateWait hands control to the think table after a delay,
 * and the table picks the next attack for the level that getThinkLevel reports. Damage is only
 * taken on part 0. onDie switches to the Die state, which calls finishBossDie once its timer ends.
 */
using System;
using UniRx;
using UniRx.Async;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using app;
using app.bullet;
using app.fb.action;
using app.gamemodel.action;
using app.manager;
using app.think;

namespace app {
	public class EnemyForestBoss : Enemy {
		/// <summary>
		/// Static, so it is shared by every instance; createStateHash fills it in Awake from the
		/// FBState enum.
		/// </summary>
		private static int[] stateHashes;
		
		[SerializeField] private BulletStraight SeedPrefab;
		[SerializeField] private ForestBossRoot RootPrefab;
		[SerializeField] private BulletSpike SpikePrefab;
		[SerializeField] public ForestBossHand HandL;
		[SerializeField] public ForestBossHand HandR;
		[SerializeField] private Animator FaceAnimator;
		[SerializeField] private JointShakeController ShakeR;
		[SerializeField] private JointShakeController ShakeL;
		[SerializeField] private ParticleSystem LeafR;
		[SerializeField] private ParticleSystem LeafL;
		
		/// <summary>
		/// These hashes drive PlayAnimation entries aimed at FaceAnimator, so they animate the face
		/// and not the body.
		/// </summary>
		static readonly int FANI_Wait = Animator.StringToHash("Wait");
		static readonly int FANI_Damage = Animator.StringToHash("Damage");
		static readonly int FANI_Wait2Attack = Animator.StringToHash("Wait2Attack");
		static readonly int FANI_Attack2Wait = Animator.StringToHash("Attack2Wait");
		static readonly int FANI_Wait2Down = Animator.StringToHash("Wait2Down");
		static readonly int FANI_Down2Wait = Animator.StringToHash("Down2Wait");
		
		/// <summary>
		/// Each value is cast to int and used as the state ID in both createState and think.State,
		/// so the two must agree.
		/// </summary>
		public enum FBState{
			Wait,
			Damage,
			SeedLR,
			SeedRL,
			CreateRootEasy,
			CreateRootHard,
			HandChaseLR,
			HandChaseRL,
			PressLR_A,
			PressRL_A,
			PressLR_B,
			PressRL_B,
			CreateSpikeNormal,
			CreateSpikeHard,
			HandChaseRush,
			Die,
		}
		private ObjectPool seedPool {get; set;}
		private ObjectPool rootPool {get; set;}
		private ObjectPool spikePool {get; set;}
		
		/// <summary>
		/// Reset whenever Wait is entered and advanced by deltaTime in updateWait, so it measures
		/// the current idle spell only.
		/// </summary>
		private float thinkTimer {get; set;} = 0f;
		
		protected override void Awake() {
			base.Awake();
			
			autoDieDisabled = true;
			
			// The boss takes its level from SystemManager.bossLevel, not from the floor level.
			level = SystemManager.Instance.bossLevel;
			
			isNoTerrainHit = true;
			
			// The pools must exist before the states below are created, because the bullet, root
			// and spike actions take them in their constructors.
			seedPool = new ObjectPool(SeedPrefab, null);
			rootPool = new ObjectPool(RootPrefab, null);
			spikePool = new ObjectPool(SpikePrefab, null);
			
			createStateHash<FBState>(ref stateHashes);
			
			// noAutoFinish keeps the wait face looping, so this state only ends when updateWait
			// lets the think table switch state.
			createState((int)FBState.Wait)
			 .addSetupEvent(() => thinkTimer = 0f)
			 .add(new PlayAnimation(0){hashID = FANI_Wait, targetAnimator = FaceAnimator, noAutoFinish = true})
			 .addThinkEvent(updateWait);
			// Plays the damage face, holds for 60, then returns to Wait.
			createState((int)FBState.Damage)
			 .add(new PlayAnimation(0){hashID = FANI_Damage, targetAnimator = FaceAnimator})
			 .add(new Timer(60f))
			 .addThinkFinishedEvent(() => setState(FBState.Wait));
			 
			// Plays the damage face for 120 and then calls finishBossDie, which ends the death
			// sequence.
			createState((int)FBState.Die)
			 .add(new PlayAnimation(0){hashID = FANI_Damage, targetAnimator = FaceAnimator})
			 .add(new Timer(120f))
			 .addThinkFinishedEvent(finishBossDie);
			 
			// Sequence: the windup face, a 20 delay, a five-way seed fan from 198° to 324° fired
			// 2.25 blocks below the boss, then the face returns to wait.
			createState((int)FBState.SeedLR).add(
				new Sequence()
				.add(new PlayAnimation(0){hashID = FANI_Wait2Attack, targetAnimator = FaceAnimator}, false)
				.add(new Timer(20f), false)
				.add(new BulletGeneratorRot(seedPool){
					div = 5,
					startRad = Mathf.Deg2Rad*198f,
					endRad = Mathf.Deg2Rad*324f,
					offset = new Vector3(0f, -Extentions.block(2.25f), 0f),
					se = 0
				}, false)
				.add(new PlayAnimation(0){hashID = FANI_Attack2Wait, targetAnimator = FaceAnimator}, false)
			)
			.addThinkFinishedEvent(() => setState(FBState.Wait));
			
			// Same as SeedLR, but startRad is larger than endRad, so the fan sweeps the other way.
			createState((int)FBState.SeedRL).add(
				new Sequence()
				.add(new PlayAnimation(0){hashID = FANI_Wait2Attack, targetAnimator = FaceAnimator}, false)
				.add(new Timer(20f), false)
				.add(new BulletGeneratorRot(seedPool){
					div = 5,
					startRad = 5.8747783f,
					endRad = 3.6756637f,
					offset = new Vector3(0f, -Extentions.block(2.25f), 0f),
					se = 0
				}, false)
				.add(new PlayAnimation(0){hashID = FANI_Attack2Wait, targetAnimator = FaceAnimator}, false)
			)
			.addThinkFinishedEvent(() => setState(FBState.Wait));
			
			// The easy variant uses maxCount 3 and timing 60. The hard variant uses 6 and 15.
			createState((int)FBState.CreateRootEasy)
			.add(new CreateRoot(rootPool){maxCount = 3, timing = 60f})
			.addThinkFinishedEvent(() => setState(FBState.Wait));
			
			createState((int)FBState.CreateRootHard)
			.add(new CreateRoot(rootPool){maxCount = 6, timing = 15f})
			.addThinkFinishedEvent(() => setState(FBState.Wait));
			
			createState((int)FBState.CreateSpikeNormal)
			.add(new CreateSpike(spikePool){maxCount = 2, timing = 60f})
			.addThinkFinishedEvent(() => setState(FBState.Wait));
			
			createState((int)FBState.CreateSpikeHard)
			.add(new CreateSpike(spikePool){maxCount = 6, timing = 15f})
			.addThinkFinishedEvent(() => setState(FBState.Wait));
			
			// Sends the left hand, waits 60, sends the right hand, waits 60, so one run lasts 120
			// before Wait.
			createState((int)FBState.HandChaseLR).add(
				new Sequence()
				.add(new ControlHand(){isLeftHand = true}, false)
				.add(new Timer(60f), false)
				.add(new ControlHand(){isLeftHand = false}, false)
				.add(new Timer(60f), false)
			)
			.addThinkFinishedEvent(() => setState(FBState.Wait));
			
			createState((int)FBState.HandChaseRL).add(
				new Sequence()
				.add(new ControlHand(){isLeftHand = false}, false)
				.add(new Timer(60f), false)
				.add(new ControlHand(){isLeftHand = true}, false)
				.add(new Timer(60f), false)
			)
			.addThinkFinishedEvent(() => setState(FBState.Wait));
			
			// Six hand commands that alternate and start with the right hand, each followed by 70,
			// for 420 in all.
			createState((int)FBState.HandChaseRush).add(
				new Sequence()
				.add(new ControlHand(){isLeftHand = false}, false)
				.add(new Timer(70f), false)
				.add(new ControlHand(){isLeftHand = true}, false)
				.add(new Timer(70f), false)
				.add(new ControlHand(){isLeftHand = false}, false)
				.add(new Timer(70f), false)
				.add(new ControlHand(){isLeftHand = true}, false)
				.add(new Timer(70f), false)
				.add(new ControlHand(){isLeftHand = false}, false)
				.add(new Timer(70f), false)
				.add(new ControlHand(){isLeftHand = true}, false)
				.add(new Timer(70f), false)
			)
			.addThinkFinishedEvent(() => setState(FBState.Wait));
			
			// The four press states differ only in which hand goes first and which hand gets
			// pattern true.
			createState((int)FBState.PressLR_A).add(
				new Sequence()
				.add(new ControlHand(){isLeftHand = true, isPress = true, pattern = true}, false)
				.add(new Timer(60f), false)
				.add(new ControlHand(){isLeftHand = false, isPress = true, pattern = false}, false)
				.add(new Timer(60f), false)
			)
			.addThinkFinishedEvent(() => setState(FBState.Wait));
			
			createState((int)FBState.PressRL_A).add(
				new Sequence()
				.add(new ControlHand(){isLeftHand = false, isPress = true, pattern = true}, false)
				.add(new Timer(60f), false)
				.add(new ControlHand(){isLeftHand = true, isPress = true, pattern = false}, false)
				.add(new Timer(60f), false)
			)
			.addThinkFinishedEvent(() => setState(FBState.Wait));
			
			createState((int)FBState.PressLR_B).add(
				new Sequence()
				.add(new ControlHand(){isLeftHand = true, isPress = true, pattern = false}, false)
				.add(new Timer(60f), false)
				.add(new ControlHand(){isLeftHand = false, isPress = true, pattern = true}, false)
				.add(new Timer(60f), false)
			)
			.addThinkFinishedEvent(() => setState(FBState.Wait));
			
			createState((int)FBState.PressRL_B).add(
				new Sequence()
				.add(new ControlHand(){isLeftHand = false, isPress = true, pattern = false}, false)
				.add(new Timer(60f), false)
				.add(new ControlHand(){isLeftHand = true, isPress = true, pattern = true}, false)
				.add(new Timer(60f), false)
			)
			.addThinkFinishedEvent(() => setState(FBState.Wait));
			
			// Must run last, after every state it references has been created.
			setupThink();
		}

		private think.Manager thinkTable {get; set;}
		
		private void setupThink() {
			thinkTable = new think.Manager(this);
			
			// root1 and root2 share once(2), and spike1 and spike2 share once(4); the hand and
			// press entries all use timer(3, 300f).
			var seed1 = new think.State((int)FBState.SeedLR).once(0);
			var seed2 = new think.State((int)FBState.SeedRL).once(1);
			var root1 = new think.State((int)FBState.CreateRootEasy).once(2);
			var root2 = new think.State((int)FBState.CreateRootHard).once(2);
			var hand1 = new think.State((int)FBState.HandChaseLR).timer(3, 300f);
			var hand2 = new think.State((int)FBState.HandChaseRL).timer(3, 300f);
			var press1 = new think.State((int)FBState.PressLR_A).timer(3, 300f);
			var press2 = new think.State((int)FBState.PressRL_A).timer(3, 300f);
			var press3 = new think.State((int)FBState.PressLR_B).timer(3, 300f);
			var press4 = new think.State((int)FBState.PressRL_B).timer(3, 300f);
			var spike1 = new think.State((int)FBState.CreateSpikeNormal).once(4);
			var spike2 = new think.State((int)FBState.CreateSpikeHard).once(4);
			
			// Level 0 mixes seeds, easy roots and hand chases. Levels 1 and 2 add spikes and
			// presses, and level 2 swaps in the hard root and spike states.
			var lv0 = new think.Random().level<think.Random>(0)
			.add(seed1, 50f)
			.add(seed2, 50f)
			.add(root1, 50f)
			.add(hand1, 25f)
			.add(hand2, 25f);
			
			var lv1 = new think.Random().level<think.Random>(1)
			.add(seed1, 50f)
			.add(seed2, 50f)
			.add(root1, 50f)
			.add(spike1, 100f)
			.add(press1, 12f)
			.add(press2, 12f)
			.add(press3, 12f)
			.add(press4, 12f);
			
			var lv2 = new think.Random().level<think.Random>(2)
			.add(seed1, 50f)
			.add(seed2, 50f)
			.add(root2, 50f)
			.add(spike2, 100f)
			.add(press1, 12f)
			.add(press2, 12f)
			.add(press3, 12f)
			.add(press4, 12f)
			.add(hand1, 12f)
			.add(hand2, 12f);
			
			// Links the levels in order 0 → 1 → 2; only lv0 is added to the table directly.
			lv0.next(lv1).next(lv2);
			
			thinkTable.add(lv0);
		}

		private float timer { get; set; } = 0f;

		/// <summary>
		/// Does nothing until 30 has accumulated; for example, at deltaTime 1 per frame that is 30
		/// frames. It then sets the table level from getThinkLevel() and executes the table.
		/// </summary>
		private void updateWait() {
			thinkTimer += deltaTime;

			if(thinkTimer >= 30f) {
				thinkTable.level = getThinkLevel();
				thinkTable.execute();
			}
		}

		protected override void Start() {
			base.Start();
			
			pressWork.isMaxWeight = true;
			
			// Seeds this boss's randomness from the shared item random.
			randomSeed = AppRandom.itemRandom.Next();
		}

		protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID) {

			// Hits on any part other than 0 are ignored entirely: there is no shake, no leaves and
			// no base damage handling.
			if (partsID == 0) {
				// Both shake joints get a 0.1-block amplitude for 15.
				ShakeR.setup(Extentions.block(0.1f), 15f);
				ShakeL.setup(Extentions.block(0.1f), 15f);

				LeafR.Play();
				LeafL.Play();

				base.onDamageHit(data, owner, partsID);
			}
		}

		protected override void onDie(GameModel owner) {
			base.onDie(owner);

			setState(FBState.Die);

			requestEffect(0, 0f);
			
			// Repeats SE 3 every 300 ms of real time. AddTo ties the subscription to this
			// GameObject, so it stops when the boss is destroyed.
			Observable.Interval(System.TimeSpan.FromMilliseconds(300))
			.Subscribe(_ => {
				SEManager.Instance.RequestSE(3, 10);
			})
			.AddTo(gameObject);
			
			BgmManager.Instance.stopBGM();

			SystemManager.Instance.achievement.setAchievement(Achievement.Flag.ForestBoss);
		}

		protected override void Update() {
			base.Update();

			// Runs after base.Update each frame and relies on thinkTable having been built in
			// Awake.
			thinkTable.update(deltaTime);
		}
	}
}
