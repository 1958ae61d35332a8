/*
 * Drives a boss enemy as a state machine. Awake registers each EOState with its animation,
 * movement and attack steps and the state it moves to next. setupThink builds a weighted random
 * table whose entries are the first states of the attack chains. start begins the intro: the boss
 * descends, opens the side walls and roars, then enters Wait. In Wait, think counts down a timer
 * and lets the table pick an attack. Every attack chain, and Damage, ends back in Wait, where
 * setupWait picks the table level again from HP and difficulty. Three object pools supply ring
 * bullets, homing bullets and bombs, and onDie empties them before the Die state plays.
 */
using UnityEngine;
using UniRx;
using DG.Tweening;
using static EasingLerps;
using UnityEngine.Tilemaps;
using app.character.action;
using app.gamemodel.action;
using app.manager;
using app.think;
using app.bullet;
using State = app.gamemodel.action.State;
using Sequence = app.gamemodel.action.Sequence;
using Random = app.think.Random;

namespace app {
	public class EnemyOldGodB : Enemy {
		/// <summary>
		/// Reads the difficulty setting on every access. The values used while Awake builds the
		/// states are fixed at that moment, while the lambdas and setupWait check it again at run
		/// time.
		/// </summary>
		private bool isVeryHard {
			get { return Singleton<SystemManager>.Instance.setting.difficulty == GameDef.Difficulty.Veryhard; }
		}
		
		/// <summary>
		/// Each value is cast to int and used as the state id for createState and setState, and as
		/// the target of the think states in setupThink.
		/// </summary>
		enum EOState {
			Wait,
			Damage,
			AttackAStart,
			AttackA,
			AttackAEnd,
			AttackAStart_Combo,
			AttackA_Combo_00,
			AttackA_Combo_01,
			AttackBStart_00,
			AttackB_00,
			AttackBEnd_00,
			AttackBStart_01,
			AttackB_01,
			AttackBEnd_01,
			AttackCStart_00,
			AttackC_00,
			AttackCEnd_00,
			AttackCStart_01,
			AttackC_01,
			AttackCEnd_01,
			AttackDStart,
			AttackDStart2,
			AttackD,
			AttackDEnd,
			AttackEStart,
			AttackE,
			AttackEStart2,
			AttackE2,
			AttackE2_1,
			AttackEEnd,
			AttackFStart,
			AttackFStart2,
			AttackF,
			AttackFEnd,
			Appear0,
			Appear1,
			Appear2,
			Die
		};
		
		[SerializeField] private ParticleSystem[] Effects = default;

		[SerializeField] private MapChipResource MapChip = default;
		
		/// <summary>
		/// Landing point of the intro descent, set in start to 300 below the spawn position. It is
		/// read only by updateInitShadowScale to place and size the shadow.
		/// </summary>
		Vector3 targetPosition { get; set; }
		
		private readonly int AttackAHash = Animator.StringToHash("AttackA");
		
		/// <summary>
		/// DIV2 is the number of bombs per ring in createBomb, so their angles are 90 degrees
		/// apart. DIV is the number of bullets per ring in createBullet, so their angles are 45
		/// degrees apart.
		/// </summary>
		private int DIV2 = 4;
		private int DIV = 8;
		/// <summary>
		/// Each entry becomes a bullet's transform.position unchanged in createHomingBullet, so
		/// these are absolute positions and do not move with the boss.
		/// </summary>
		[SerializeField] Vector3[] HomingBulletPositionsA = default;
		[SerializeField] Vector3[] HomingBulletPositionsB = default;
		
		/// <summary>
		/// Set by setTargetPositionAndDirection to the take-off position moved 2 blocks down.
		/// setupKickDirection measures the kick slide direction from this point.
		/// </summary>
		Vector3 originalPos;
		
		[SerializeField] BulletOldGodHoming BulletHomingPrefab = default;
		ObjectPool homingBulletPool { get; set; }
		
		protected override void Start() {
			base.Start();

			// The homing pool is created here in Start, while the ring-bullet and bomb pools are
			// created at the end of Awake.
			homingBulletPool = new ObjectPool(BulletHomingPrefab, GameManager.temp);
		}
		
		public EnemyOldGodB() {
			hp = 1;
		}

		[SerializeField] Bullet BulletPrefab = default;
		[SerializeField] Bullet BombPrefab = default;
		[SerializeField] Tilemap TileMap = default;
		[SerializeField] private Tilemap UpperTileMap;
		
		protected override void start() {
			base.start();

			requestShadow();
			shadow.setBaseSize(48f);
			shadow.setSize(1f);
			shadow.setDrawPriority(EnemyDraw.Shadow);
			setState(EOState.Appear0);

			// Marks the landing spot for the shadow. It matches Appear0's MoveStraight distance of
			// 300 straight down.
			targetPosition = position - new Vector3(0f, 300f, 0f);
			moveDirection = Mathf.PI;

			// On VeryHard, DP is set to 1200, HP is doubled and attackRate becomes 2. attackRate
			// is copied into every bullet and bomb as baseAttack.
			if (isVeryHard) {
				initializeDP(1200f);
				initializeHP(maxHP * 2);
				attackRate = 2f;
			}
		}

		protected override void Awake() {
			base.Awake();
      
			scaleFlipMode = ScaleFlipMode.X_MINUS_DIRECTION;
			cogOffset = 32f;
			level = Singleton<SystemManager>.Instance.bossLevel;
			autoDieDisabled = true;
			isNoTerrainHit = true;

			// Every state below is created here in Awake, so the state list must exist before
			// createState is called.
			this.createStateList<EOState>(-1);

			createState((int)EOState.Appear0)
				.addSetupEvent(() => {
					// -1.5707964 is -π/2, so the descent moves straight down and overrides the PI
					// set in start.
					moveDirection = -1.5707964f;
					Singleton<BgmManager>.Instance.stopBGM();
				})
				.add(
					new AddTempStatus(
						Character.CharacterTempStatus.NoDamage | Character.CharacterTempStatus.PressOff
					) { always = true }
				)
				.add(new PlayAnimation(AnimationHashes.AttackA))
				.add(new MoveStraight(300f, 30f))
				.add(updateShadowEvent())
				.addThinkEvent(updateInitShadowScale)
				.addThinkFinishedEvent(() => { setState(EOState.Appear1); })
				.addFinalizer(() => {
					// Runs when the descent ends. It turns terrain collision back on and warps to
					// the landing position so the boss settles on the map grid.
					isNoTerrainHit = false;
					warp(transform.position);
				})
			;

			// Second intro step: appear1Setup opens the floor tiles and starts the effects, then
			// the boss roars and shakes the camera while staying invulnerable.
			app.gamemodel.action.State state = createState((int)EOState.Appear1)
				.addSetupEvent(appear1Setup)
				.add(updateShadowEvent())
				.add(new RequestCommonSE(CommonSE.Type.EnemyBossCry, 1))
				.add(
					new AddTempStatus(
						Character.CharacterTempStatus.NoDamage | Character.CharacterTempStatus.PressOff
					) { always = true }
				)
				.add(new PlayAnimation(AnimationHashes.AttackB))
				.add(new RequestCameraShake(3.5f, 1f))
				.addThinkFinishedEvent(() => { setState(EOState.Appear2); })
			;
			// Restarts music track 2 after Appear0 stopped the BGM.
			state.addFinalizer(() => {
				Singleton<BgmManager>.Instance.play(2);
			});
			
			// These three animations play in order as one sequence, so Appear2 ends only after
			// AttackCEnd has finished.
			Sequence attackCAnim = new Sequence()
				.add(new PlayAnimation(AnimationHashes.AttackCStart), false)
				.add(new PlayAnimation(AnimationHashes.AttackC), false)
				.add(new PlayAnimation(AnimationHashes.AttackCEnd), false);
			createState((int)EOState.Appear2)
				.add(new RequestSE(0, 0, -1f))
				.add(new ChangeFilter(ChangeFilter.Type.OutSide, 30f))
				.add(updateShadowEvent())
				.add(
					new AddTempStatus(
						Character.CharacterTempStatus.NoDamage | Character.CharacterTempStatus.PressOff
					) { always = true }
				)
				.add(attackCAnim)
				.addThinkFinishedEvent(gotoWait)
			;

			// Endless keeps this state running without limit, so it is left only when think
			// executes an attack.
			createState((int)EOState.Wait)
				.addSetupEvent(setupWait)
				.add(updateShadowEvent())
				.add(new PlayAnimation(AnimationHashes.Wait))
				.add(new Endless())
				.addThinkEvent(updateWait)
			;

			createAttackAStart(EOState.AttackAStart, EOState.AttackA);
			// On VeryHard the first jump's Parabola lasts 30 instead of 45, so it is quicker.
			createAttackA(EOState.AttackA, EOState.AttackAEnd, isVeryHard ? 30f : 45f);
			
			// Combo chain: AttackAStart_Combo → two jump slams (AttackA_Combo_00, _01) →
			// AttackDStart2. The kick windup state is skipped, so the third move is the dash.
			createAttackAStart(EOState.AttackAStart_Combo, EOState.AttackA_Combo_00);
			createAttackA(EOState.AttackA_Combo_00, EOState.AttackA_Combo_01, isVeryHard ? 30f : 45f);
			// The second combo slam always uses 45, whatever the difficulty.
			createAttackA(EOState.AttackA_Combo_01, EOState.AttackDStart2, 45f);
			
			createState((int)EOState.AttackAEnd)
				.add(updateShadowEvent())
				.add(new PlayAnimation(AnimationHashes.AttackBEnd))
				.addThinkFinishedEvent(gotoWait)
			;

			// The B attacks spawn one homing bullet at each fixed position when the loop state
			// starts. Set A and set B go with think levels 0 and 1.
			createBulletAction(EOState.AttackBStart_00, EOState.AttackB_00, EOState.AttackBEnd_00, new GeneralEvent {
				onStart = () => {
					createHomingBullet(HomingBulletPositionsA);
				},
				always = true
			});
			createBulletAction(EOState.AttackBStart_01, EOState.AttackB_01, EOState.AttackBEnd_01, new GeneralEvent {
				onStart = () => {
					createHomingBullet(HomingBulletPositionsB);
				},
				always = true
			});
			
			// Fires a ring of eight bullets rotated half a step (22.5 degrees), then 20 later an
			// unrotated ring, so the second ring fills the gaps of the first.
			Sequence attackCSeq00 = new Sequence()
				.add(() => { createBullet(true); }, false, false)
				.wait(20f, false)
				.add(() => { createBullet(false); }, false, false);
			
			createBulletAction(EOState.AttackCStart_00, EOState.AttackC_00, EOState.AttackCEnd_00, attackCSeq00);
			
			// Same timing as attackCSeq00, but with reverse: the bullets start on a wider ring and
			// fly back across it.
			Sequence attackCSeq01 = new Sequence()
				.add(() => { createBullet(true, reverse: true); }, false, false)
				.wait(20f, false)
				.add(() => { createBullet(false, reverse: true); }, false, false);
			
			createBulletAction(EOState.AttackCStart_01, EOState.AttackC_01, EOState.AttackCEnd_01, attackCSeq01);
			
			// Kick windup: it plays the animation and then enters AttackDStart2, the state the A
			// combo also jumps into.
			createState((int)EOState.AttackDStart)
				.add(new PlayAnimation(AnimationHashes.AttackAStart))
				.addThinkFinishedEvent(() => { setState(EOState.AttackDStart2); })
			;
			
			// 突進
			createState((int)EOState.AttackD)
				.addSetupEvent(setTargetPositionAndDirection)
				.add(new PlayAnimation(AnimationHashes.AttackD))
				.add(new AddTempStatus(Character.CharacterTempStatus.NoDamage | Character.CharacterTempStatus.PressOff))
				.add(new StraightJump(isVeryHard ? 10f : 20f, Extentions.block(1f)))
				.add(new NoTerrainHit())
				.addThinkFinishedEvent(() => { setState(EOState.AttackDEnd); })
			;

			Sequence attackDSeq2 = new Sequence()
				.add(new PlayAnimation(AnimationHashes.AttackA), false)
				.add(new Parabola(isVeryHard ? 10f : 30f, Extentions.block(1f)){half = true}, false);
			// attackDSeq1 is built by further add calls on attackDSeq2. The looping cry and
			// AttackDStart animation come after the animation and half parabola defined above.
			Sequence attackDSeq1 = attackDSeq2
				.add(new RequestCommonSE(CommonSE.Type.EnemyBossCry, 13) { loopTimer = 12f, always = true }, true)
				.add(new PlayAnimation(AnimationHashes.AttackDStart), false);
			
			createState((int)EOState.AttackDStart2)
				.addSetupEvent(()=>
				{
					// Aiming the hop at the current position makes this half parabola go up and
					// come down in place before the dash.
					targetPos = position;
				})
				.add(attackDSeq1)
				.add(new SetWeight(-1f))
				.add(new NoTerrainHit())
				.add(new AddTempStatus(Character.CharacterTempStatus.NoDamage | Character.CharacterTempStatus.PressOff){ always = true})
				.addThinkFinishedEvent(() => { setState(EOState.AttackD); })
			;

			// setupKickDirection needs the originalPos stored by AttackD's setup, so this state
			// must follow AttackD.
			app.gamemodel.action.State attackDEnd = createState((int)EOState.AttackDEnd)
				.addSetupEvent(setupKickDirection)
				.add(updateShadowEvent())
				.add(new RequestCommonSE(CommonSE.Type.EnemyBossCry, 1))
				.add(new RequestEffect(2, true))
				.add(new RequestEffect(3, true))
				.add(new RequestCollision(6) { always = true });
			
			// Slides a further 2 blocks along the kick direction over 20, with Back_InOut easing.
			attackDEnd
				.add(new MoveStraight(Extentions.block(2f), 20f)
					{ useEasing = true, easing = EasingInOutType.Back_InOut })
				.add(new PlayAnimation(AnimationHashes.AttackDEnd));
				;
			
			attackDEnd.add(new RequestCameraShake(1f, 0.2f) { always = true }).addThinkFinishedEvent(gotoWait);
			
			// setupPunchCombo aims and sets comboCount. After 40 the first punch (AttackE) starts.
			createState((int)EOState.AttackEStart)
				.addSetupEvent(setupPunchCombo)
				.add(new PlayAnimation(AnimationHashes.AttackEStart))
				.wait(40f)
				.addThinkFinishedEvent(() => { setState(EOState.AttackE); })
			;
			
			Sequence attackESeq0 = new Sequence()
				.wait(4f, false)
				.add(new RequestCollision(5), false);
			
			// First punch: it moves 48 toward the aim over 10, and collision 5 starts 4 after the
			// state begins.
			createState((int)EOState.AttackE)
				.addSetupEvent(setTargetPositionAndDirection)
				.add(new RequestEffect(2, true))
				.add(new PlayAnimation(AnimationHashes.AttackE))
				.add(new RequestCameraShake(1f, 0.2f))
				.add(new RequestCommonSE(CommonSE.Type.EnemyBossCry, 2))
				.add(attackESeq0)
				.add(new MoveStraight(48f, 10f))
				.add(updateShadowEvent())
				.addThinkFinishedEvent(() => { setState(EOState.AttackEStart2); })
			;
			
			createState((int)EOState.AttackEStart2)
				.addSetupEvent(setTargetPositionAndDirection)
				.add(new PlayAnimation(Animator.StringToHash("AttackEStart_02")))
				.addThinkFinishedEvent(() => { setState(EOState.AttackE2); })
			;
			
			Sequence attackE2Seq0 = new Sequence()
				.wait(4f, false)
				.add(new RequestCollision(5), false);
			
			// Second punch: on VeryHard it travels 80 over 15 instead of 48 over 10. checkCombo
			// then decides whether another pair of punches follows.
			createState((int)EOState.AttackE2)
				.addSetupEvent(setTargetPositionAndDirection)
				.add(new RequestEffect(2, true))
				.add(new PlayAnimation(Animator.StringToHash("AttackE_02")))
				.add(new MoveStraight(isVeryHard ? 80f : 48f, isVeryHard ? 15f : 10f))
				.add(new RequestCommonSE(CommonSE.Type.EnemyBossCry, 2))
				.add(new RequestCameraShake(1f, 0.2f))
				.add(updateShadowEvent())
				.add(attackE2Seq0)
				.addThinkFinishedEvent(checkCombo)
			;
			
			// Aims again and goes back to AttackE, which starts the next pair of punches.
			createState((int)EOState.AttackE2_1)
				.addSetupEvent(setTargetPositionAndDirection)
				.add(new PlayAnimation(Animator.StringToHash("AttackE2_1")))
				.add(updateShadowEvent())
				.addThinkFinishedEvent(() => { setState(EOState.AttackE); })
			;
			
			createState((int)EOState.Damage)
				.add(new PlayAnimation(AnimationHashes.Damage))
				.wait(isVeryHard ? 60f : 120f)
				.addThinkFinishedEvent(() => {
					resetDP();
					gotoWait();
				})
			;
			
			createState((int)EOState.AttackEEnd)
				.add(new PlayAnimation(AnimationHashes.AttackEEnd))
			.add(updateShadowEvent())
				.addThinkFinishedEvent(gotoWait)
				;

			// The death state: it plays the damage filter, and after Timer(120) finishBossDie
			// runs.
			createState((int)EOState.Die)
				.add(new RequestSE(0, 0, -1f))
				.add(new PlayAnimation(AnimationHashes.AttackCStart))
				.add(updateShadowEvent())
				.add(new ChangeFilter(ChangeFilter.Type.Damage, 30f))
				.add(new Timer(120f))
				.addThinkFinishedEvent(finishBossDie)
				;
			
			createState((int)EOState.AttackFStart)
				.addSetupEvent(setTargetPositionAndDirection)
				.add(new PlayAnimation(AnimationHashes.AttackAStart))
				.addThinkFinishedEvent(() => { setState(EOState.AttackFStart2); })
				;
			
			Sequence attackFSeq2 = new Sequence()
				.add(new PlayAnimation(AnimationHashes.AttackA), false)
				.add(new Parabola(isVeryHard ? 10f : 30f, Extentions.block(1f)){half = true}, false);
			Sequence attackFSeq1 = attackFSeq2
				.add(new RequestCommonSE(CommonSE.Type.EnemyBossCry, 13) { loopTimer = 12f, always = true }, true)
				.add(new PlayAnimation(AnimationHashes.AttackBStart), false);

			createState((int)EOState.AttackFStart2)
				.addSetupEvent(setTargetPositionAndDirection)
				.add(attackFSeq1)
				.add(new SetWeight(-1f))
				.add(new NoTerrainHit())
				.add(new AddTempStatus(Character.CharacterTempStatus.NoDamage | Character.CharacterTempStatus.PressOff){ always = true})
				.addThinkFinishedEvent(() => { setState(EOState.AttackF); })
				;

			// setupBomb sets targetPos 32 below the current spot, and LerpPosition(4) moves the
			// boss there while invulnerable.
			createState((int)EOState.AttackF)
				.addSetupEvent(setupBomb)
				.add(new PlayAnimation(AnimationHashes.AttackB))
				.add(new AddTempStatus(Character.CharacterTempStatus.NoDamage | Character.CharacterTempStatus.PressOff))
				.add(new LerpPosition(4f))
				.add(new NoTerrainHit())
				.addThinkFinishedEvent(() => { setState(EOState.AttackFEnd); })
				;
			
			// Four bomb bursts at growing radii of 1, 3, 5 and 7 blocks, 10 apart. That makes at
			// most 16 bombs, minus any blocked by walls.
			Sequence attackBombSequence = new Sequence()
				.add(() => createBomb(1f), false, false)
				.wait(10f, false)
				.add(() => createBomb(3f), false, false)
				.wait(10f, false)
				.add(() => createBomb(5f), false, false)
				.wait(10f, false)
				.add(() => createBomb(7f), false, false);

			app.gamemodel.action.State attackFEnd = createState((int)EOState.AttackFEnd)
				.add(updateShadowEvent())
				.add(attackBombSequence)
				.add(new RequestCommonSE(CommonSE.Type.EnemyBossCry, 1))
				.add(new RequestEffect(2, true))
				.add(new RequestEffect(3, true))
				.add(new RequestCollision(6) { always = true })
				.add(new PlayAnimation(AnimationHashes.AttackBEnd));

			attackFEnd.add(new RequestCameraShake(1f, 0.2f) { always = true }).addThinkFinishedEvent(gotoWait);
			
			// Each think state refers to a state id registered above.
			setupThink();
			
			bulletPool = new ObjectPool(BulletPrefab, GameManager.temp);
			bombPool = new ObjectPool(BombPrefab, GameManager.temp);
		}

		void createBomb(float offset) {
			// With DIV2 = 4 the step is π/2. For example, offset 3 gives bombs 3 blocks right, up,
			// left and down of the boss.
			float increment = Mathf.PI * 2f / DIV2;

			// Bombを生成する座標に壁があれば、生成しない
			for (int i = 0; i < DIV2; i++) {
				float theta = i * increment;
				var pos = position + new Vector3(
					Extentions.block(theta.cos() * offset),
					Extentions.block(theta.sin() * offset),
					0f
				);

				// A position blocked by any collider type other than None is skipped. The other
				// bombs of the ring are still placed.
				if (astar.getColliderType2(pos) != Tile.ColliderType.None) continue;

				var bullet = bombPool.request<Bullet>(GameManager.temp);
				bullet.position = pos;
				bullet.level = level;
				bullet.owner = this;
				bullet.baseAttack = attackRate;
			}
		}

		void setupBomb() {
			targetPos = position + new Vector3(0, -32f);
		}
		
		/// <summary>
		/// Level 0 gives comboCount 0, which is a single pair of punches. Any other level gives 1,
		/// so checkCombo loops once and four punches land.
		/// </summary>
		void setupPunchCombo() {
			setTargetPositionAndDirection();

			if (thinkTable.level == 0) {
				comboCount = 0;
				return;
			}
			comboCount = 1;
		}

		/// <summary>
		/// Level 1 trace: comboCount 1 leads to E, E2, then the check lowers it to 0 and goes to
		/// E2_1, E, E2, then the check sees 0 and goes to AttackEEnd.
		/// </summary>
		void checkCombo() {
			if (comboCount == 0) {
				setState(EOState.AttackEEnd);
				return;
			}
			
			--comboCount;
			setState(EOState.AttackE2_1);
		}

		int comboCount { get; set; }

		void createAttackAStart(EOState state, EOState nextState) {
			createState((int)state)
				.add(new PlayAnimation(AnimationHashes.AttackAStart))
				.addThinkFinishedEvent(() => { setState(nextState); })
			;
		}

		/// <summary>
		/// The position is set after initializeBullet, directly on the transform, with each entry
		/// used as given.
		/// </summary>
		void createHomingBullet(Vector3[] pos) {
			foreach (var item in pos) {
				var bullet = homingBulletPool.request<Bullet>(GameManager.temp);
				initializeBullet(bullet);
				bullet.transform.position = item;
			}
		}

		/// <summary>
		/// Builds a three-state chain: a start pose, a loop state that runs act and shakes the
		/// camera after 20, and an end pose that returns to Wait.
		/// </summary>
		void createBulletAction(EOState stateS, EOState stateL, EOState stateE, app.gamemodel.action.Action act) {
			createState((int)stateS)
				.add(new PlayAnimation(AnimationHashes.AttackCStart))
				.add(updateShadowEvent())
				.addThinkFinishedEvent(() => { setState(stateL); })
			;
			
			createState((int)stateL)
				.add(new RequestSE(0, 0, -1f))
				.add(new PlayAnimation(AnimationHashes.AttackC))
				.add(act)
				.wait(20f)
				.add(new RequestCameraShake(2.5f, 1f))
				.add(updateShadowEvent())
				.addThinkFinishedEvent(() => {
					// On VeryHard the end pose is skipped and the boss goes straight back to Wait.
					if (isVeryHard) {
						gotoWait();
						return;
					}
					setState(stateE);
				})
			;
			
			createState((int)stateE)
				.add(new PlayAnimation(AnimationHashes.AttackCEnd))
				.add(updateShadowEvent())
				.addThinkFinishedEvent(gotoWait)
			;
		}

		/// <summary>
		/// Builds one jump slam. It arcs over delay toward the player's centre of gravity and stays
		/// invulnerable with no terrain hit while airborne. The effects, camera shake and collision
		/// 3 follow the parabola inside seqA0. The loop parameter is not read.
		/// </summary>
		void createAttackA(EOState state, EOState nextState, float delay, bool loop = false) {
			Sequence seqA0 = new Sequence()
				.add(new Parabola(delay, Extentions.block(2f)), false)
				.add(new RequestCommonSE(CommonSE.Type.EnemyBossCry, 1), false)
				.add(new RequestEffect(0, false), true)
				.add(new RequestEffect(1, false), true)
				.add(new RequestCameraShake(2.5f, 0.2f), true)
				.add(new RequestCollision(3), true)
			;
			app.gamemodel.action.State s = createState((int)state)
				.addSetupEvent(()=>{
					// The target is taken once, when the state is set up, so the arc does not
					// follow the player after take-off.
					targetPos = GameManager.player.cog;
				})
				.add(new RequestCameraShake(2.5f, 0.2f))
				.add(seqA0)
				.add(new RequestCommonSE(CommonSE.Type.EnemyBossCry, 13) { loopTimer = 12f, always = true })
				.add(new SetWeight(-1f))
				.add(new NoTerrainHit())
			;
			
			s.add(new AddTempStatus(Character.CharacterTempStatus.NoDamage | Character.CharacterTempStatus.PressOff){ always = true})
				.add(new PlayAnimation(AnimationHashes.AttackA))
				.addThinkFinishedEvent(() => { setState(nextState, true); })
			;
		}

		/// <summary>
		/// Spawns DIV bullets evenly around cog. useOffset rotates the ring half a step and changes
		/// the radius, and reverse widens the ring and points each bullet back across it.
		/// </summary>
		void createBullet(bool useOffset, bool reverse = false) {
			float increment = Mathf.PI * 2f / DIV;
			float offset = 0f;
			if (useOffset) {
				// Half a step: π/8, or 22.5 degrees.
				offset = Mathf.PI * 2f / DIV * .5f;
			}
			
			float bulletCOGOffset = 0.75f;
			if (useOffset) {
				// OffsetがあるときはPetのときと同じ動きにする
				bulletCOGOffset = PetChaseRange;
			}

			if (reverse) {
				// 位置調整
				bulletCOGOffset = 5f;
				// On a reverse ring, radius 7.5 goes with useOffset and 5 without.
				if (useOffset) {
					bulletCOGOffset = 7.5f;
				}
			}

			for (int i = 0; i < DIV; i++) {
				var bullet = bulletPool.request<BulletOldGodHoming>(GameManager.temp);

				// Example with useOffset: i = 2 gives theta = 2·π/4 + π/8 = 5π/8. With reverse,
				// the direction is π + 5π/8 = 13π/8, pointing through cog to the opposite side.
				float theta = i * increment + offset;
				bullet.position = cog + new Vector3(
					Extentions.block(theta.cos() * bulletCOGOffset),
					Extentions.block(theta.sin() * bulletCOGOffset),
					0f
				);
				if (reverse) {
					bullet.rotationZ = bullet.moveDirection = Mathf.PI + theta;
				} else {
					bullet.rotationZ = bullet.moveDirection = theta;	
				}
				bullet.level = level;
				bullet.owner = this;
				bullet.baseAttack = attackRate;
				// Only the first bullet of each ring is flagged, so a ring plays one sound, not
				// eight.
				bullet.callSE = i == 0;
			}
		}

		/// <summary>
		/// Aims the slide from the point 2 blocks below the take-off spot toward where the dash
		/// ended, so it continues outward from that point.
		/// </summary>
		void setupKickDirection() {
			moveDirection = FloatExtensions.atan2(position - originalPos);
		}

		app.gamemodel.action.Action updateShadowEvent() {
			// 影の位置更新
			return new GeneralEvent { onUpdate = updateShadow, always = true };
		}

		/// <summary>
		/// Besides aiming, it records targetPos and originalPos. Every state that calls it
		/// overwrites the previous take-off point.
		/// </summary>
		void setTargetPositionAndDirection() {
			setTargetDirection();
			targetPos = GameManager.player.position;
			originalPos = position;
			originalPos.y -= Extentions.block(2f);
		}

		ObjectPool bulletPool { get; set; }
		ObjectPool bombPool { get; set; }

		void initializeBullet(Bullet bul) {
			bul.owner = this;
			bul.baseAttack = attackRate;
			bul.level = level;
		}

		void appear1Setup() {
			// 下の壁を一時的に解除

			var sideTileDestroyList = new Vector3Int[] {
				// 右側
				new Vector3Int(2, -1, 0), new Vector3Int(3, -1, 0),
				new Vector3Int(2, -2, 0), new Vector3Int(3, -2, 0),

				// 左側
				new Vector3Int(-3, -1, 0), new Vector3Int(-4, -1, 0),
				new Vector3Int(-3, -2, 0), new Vector3Int(-4, -2, 0)
			};

			// Hides the upper tile layer, then on each side replaces a 2×2 block of cells with
			// ground tiles that have no collider.
			UpperTileMap.gameObject.SetActive(false);
			
			foreach (Vector3Int tilePos in sideTileDestroyList) {
				TileMap.SetColliderType(tilePos, Tile.ColliderType.None);
				TileMap.SetTile(tilePos, MapChip.Ground.CC);
			}

			foreach (ParticleSystem item in Effects) {
				item.Play();
			}

		}

		void updateWait() {
			think();
		}

		Manager thinkTable { get; set; }

		/// <summary>
		/// Level 0 uses table r0 and level 1 uses r1, which adds the AttackF opener.
		/// thinkTable.level, set in setupWait, chooses between them. The variable names do not
		/// match their targets: stateReverseSlash starts the C ring-bullet attack and
		/// stateComboSlash starts the B homing attack.
		/// </summary>
		void setupThink() {
			thinkTable = new Manager(this);

			var stateSlashA = new app.think.State((int)EOState.AttackAStart).timer(0, 300f);
			var stateReverseSlashA = new app.think.State((int)EOState.AttackCStart_00).timer(1,450);
			var stateComboSlashA = new app.think.State((int)EOState.AttackBStart_00).timer(1, 450f);
			var stateSlashB = new app.think.State((int)EOState.AttackAStart_Combo).timer(0, 300f);
			var stateReverseSlashB = new app.think.State((int)EOState.AttackCStart_01).timer(1,450);
			var stateComboSlashB = new app.think.State((int)EOState.AttackBStart_01).timer(1, 450f);
			var stateKick = new app.think.State((int)EOState.AttackDStart).timer(3, 300f);
			var stateLariat = new app.think.State((int)EOState.AttackEStart).timer(4, 300f);
			var stateTAttack = new app.think.State((int)EOState.AttackFStart).timer(5, 450f);

			var r0 = new Random()
				.level<Random>(0)
				.add(stateSlashA, 10f)
				.add(stateComboSlashA, 5f)
				.add(stateReverseSlashA, 5f)
				.add(stateKick, 10f)
				.add(stateLariat, 10f);
			var r1 = new Random()
				.level<Random>(1)
				.add(stateSlashB, 10f)
				.add(stateComboSlashB, 5f)
				.add(stateReverseSlashB, 5f)
				.add(stateKick, 10f)
				.add(stateLariat, 10f)
				.add(stateTAttack, 5f);

			// r1 is linked after r0, and the table holds only r0.
			r0.next(r1);
			thinkTable.add(r0);
		}

		/// <summary>
		/// Runs on every return to Wait, so the level can rise as soon as HP falls to half or
		/// below.
		/// </summary>
		void setupWait() {
			// 第2形態の場合はHPによって思考の強さを決める
			int level = hpRate <= 0.5f ? 1 : 0;
			
			// The comparison depends on enum order: Hard and every later difficulty force level 1,
			// whatever the HP.
			if (Singleton<SystemManager>.Instance.setting.difficulty >= GameDef.Difficulty.Hard) {
				// 強制思考runk１
				level = 1;
			}
			
			thinkTable.level = level;
			
			// On VeryHard the think timer is zero, so an attack can start on the first Wait
			// update.
			if (isVeryHard) {
				thinkTable.setThinkTimer(0f);
				return;
			}
			switch (level) {
				case 0:
					thinkTable.setThinkTimer(60f);
					break;
				case 1:
					thinkTable.setThinkTimer(30f);
					break;
			}
		}

		void gotoWait() {
			setState(EOState.Wait);
		}

		/// <summary>
		/// Returns true only on frames when an attack was picked. It turns toward the attack target
		/// before execute changes state.
		/// </summary>
		bool think() {
			thinkTable.updateThinkTimer(deltaTime);

			if (thinkTable.isThinkable == false) {
				return false;
			}

			setAttackDirection();
			thinkTable.execute();
			return true;
		}

		protected override void Update() {
			base.Update();
			// The table is updated every frame in every state, while its think timer advances only
			// in Wait through think.
			thinkTable.update(deltaTime);
		}

		void updateShadow() {
			if (shadow != null) {
				shadow.transform.position = position;
			}
		}

		void updateInitShadowScale() {
			if (shadow != null) {
				// The shadow grows as the boss nears the landing spot: at 300 away it has size 0,
				// at 150 away 0.5, and on landing 1.
				shadow.setSize(1f - position.lengthXY(targetPosition) / 300f);
				shadow.transform.position = targetPosition;
			}
		}

		protected override void onDie(GameModel owner) {
			base.onDie(owner);
			// Pooled bullets and bombs are cleared first, so no projectile outlives the boss.
			bulletPool.disposeAll();
			homingBulletPool.disposeAll();
			bombPool.disposeAll(true);
			requestEffect(4, 0f, false, true);

			// 爆発SE
			Observable.Interval(System.TimeSpan.FromMilliseconds(300f))
				.Subscribe(_ => {
					// Plays an explosion cry every 300 ms. AddTo ends the subscription when this
					// game object is destroyed.
					Singleton<SEManager>.Instance.RequestSE(CommonSE.Type.EnemyBossCry, 10);
				})
				.AddTo(this.gameObject);

			setState(EOState.Die);

			Singleton<BgmManager>.Instance?.stopBGM();

			foreach (SpriteRenderer item in LinkedSprites) {
				// Fades every linked sprite to transparent black, with a duration argument of 120.
				item.DOColor(new Color(0f, 0f, 0f, 0f), 10 * 12);
			}
			
			// Only exactly Hard unlocks OldGodHard. Every other difficulty, VeryHard included,
			// unlocks OldGod.
			if (Singleton<SystemManager>.Instance.setting.difficulty == GameDef.Difficulty.Hard) {
				Singleton<SystemManager>.Instance.achievement.setAchievement(Achievement.Flag.OldGodHard);
				return;
			}
			Singleton<SystemManager>.Instance.achievement.setAchievement(Achievement.Flag.OldGod);
		}
	}
}
