/*
 * Runs a boss enemy as a set of states built once in Awake. Each state is a chain of actions, and
 * its finish event picks the next state; most attacks lead back to Wait. In Wait the boss eases
 * between four fixed waypoints, and a think manager with one weighted table per difficulty picks
 * the next attack when its timer allows. Chain and ghost bullets are kept in lists so states can
 * clear them. Chains go in finalizers and in Damage and Die, while ghosts become homing bullets
 * aimed at the player when a countdown, restarted by each added ghost, runs out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using app.bullet;
using app.gamemodel;
using app.gamemodel.action;
using app.ghostking.action;
using app.manager;
using app.think;
using Sequence = app.gamemodel.action.Sequence;

namespace app {

public class EnemyGhostKing : Enemy {
	/// <summary>
	/// Chain bullets now on screen; removeChains shrinks and kills every entry and empties the
	/// list, so anything added here is cleared by the next state finalizer that calls it, by Damage
	/// or by Die.
	/// </summary>
	public List<Bullet> chains {get;set;} = new List<Bullet>();
	/// <summary>
	/// Ghost bullets waiting to be converted; only those still active when ghostTimer runs out
	/// become homing bullets.
	/// </summary>
	public List<Bullet> ghosts {get;set;} = new List<Bullet>();

	/// <summary>
	/// Local state IDs, cast to int for createState and setState; createStateHash receives this
	/// enum type to fill stateHashes.
	/// </summary>
	enum EOState {
		Wait,
		Damage,
		Appear,
		Hide,

		AttackA_EasyPatternA,
		AttackA_EasyPatternB,
		AttackA_NormalPatternA,
		AttackA_NormalPatternB,
		AttackA_NormalPatternC,
		AttackA_HardPatternA,
		AttackA_HardPatternB,
		AttackA_HardPatternC,
		AttackAEnd,

		AttackBStart,
		AttackB,
		AttackBEnd,
		AttackCStart,
		AttackC,
		AttackCEnd,
		AttackDStart,
		AttackDStart_Loop,
		AttackDStart_End,
		AttackD_00,
		AttackD_01,
		AttackD_02,
		AttackEStart,
		AttackE,
		AttackEEnd,
		AttackFStart,
		AttackF,
		AttackFEnd,

		ComboChain_Tackle,	//体当たり
		ComboChain_Sword,
		
		DieLoop,
		Die
    }

	/// <summary>
	/// Static, so it is shared by all instances; filled in Awake by createStateHash.
	/// </summary>
	private static int[] stateHashes;

	/// <summary>
	/// Animator hashes for the AttackD clips, which are played through these values rather than
	/// through AnimationHashes.
	/// </summary>
	private static readonly int AttackDStart_Loop = Animator.StringToHash("AttackDStart_Loop");
	private static readonly int AttackDStart_End = Animator.StringToHash("AttackDStart_End");
	private static readonly int AttackD_00 = Animator.StringToHash("AttackD_00");
	private static readonly int AttackD_01 = Animator.StringToHash("AttackD_01");
	private static readonly int AttackD_02 = Animator.StringToHash("AttackD_02");

	/// <summary>
	/// Value handed to cogOffset in Awake.
	/// </summary>
	private const float COG = 24.0F;
	[SerializeField] GameModel BulletChain;
	[SerializeField] GameModel BulletSword;
	[SerializeField] GameModel BulletGhost;
	[SerializeField] GameModel BulletHoming;
	[SerializeField] GameModel BulletBoomerang;
	[SerializeField] AfterImagerController AfterImager;

	public ObjectPool chainPool {get;set;}
	public ObjectPool swordPool {get;set;}
	/// <summary>
	/// A second pool built from the same sword model as swordPool, so each pool keeps its own set
	/// of instances.
	/// </summary>
	public ObjectPool swordPoolB {get;set;}
	public ObjectPool ghostPool {get;set;}
	public ObjectPool boomerangPool {get;set;}
	public ObjectPool homingPool {get;set;}

	/// <summary>
	/// Countdown to ghost conversion; zero or below means idle, and addGhost restarts it at 300.
	/// </summary>
	private float ghostTimer {get;set;}

	/// <summary>
	/// Chains are not removed at once: each is tweened to zero height over 20 and killed only when
	/// its tween completes.
	/// </summary>
	private void removeChains() {
		foreach (var chain in this.chains) {
			chain.transform.DOScaleY(0, 20.0F).OnComplete(() => {
				chain.kill();
			});
			chain.colliderID = -1;
		}
		// The list is emptied before the tweens finish, so the completion lambdas hold the only
		// references that later kill these chains.
		this.chains.Clear();
	}
	/// <summary>
	/// Each still-active ghost is killed and replaced at its position by a homing bullet from
	/// homingPool, turned toward the player's current position and given the boss level; inactive
	/// ghosts are just dropped.
	/// </summary>
	private void removeGhosts() {
		var addedHoming = false;
		foreach (var ghost in this.ghosts) {
			if (ghost.gameObject.activeSelf == true) {
				ghost.kill();
				addedHoming = true;
				var homing = this.homingPool.request<Bullet>(GameManager.objectPoolParent);
				var point = ghost.position;
				homing.rotationZ = (GameManager.player.position - point).radZ();
				homing.position = point;
				homing.level = this.level;
			}
		}
		// The sound plays once per call, not once per ghost, and only if a homing bullet was made.
		// Example: three active ghosts give three homing bullets and one sound.
		if (addedHoming == true) {
			requestSE(0, 3);
		}
		// Cleared even when no ghost was active, so the next addGhost starts a fresh batch.
		this.ghosts.Clear();
	}
	public void addGhost(Bullet ghost) {
		this.ghosts.Add(ghost);
		// Each added ghost restarts the full countdown, so a batch converts 300 after the last
		// ghost joins, not the first.
		this.ghostTimer = 300.0F;
	}

	/// <summary>
	/// Coordinates for the sword layouts: v00 to v04 step by 35 from 70 down to -70, h00 to h08 by
	/// 35 from -140 to 140, left and right sit at ±175, and bottom and top bound the vertical span.
	/// </summary>
	const float left = -175.0F;
	const float right = 175.0F;
	const float v00 = 70.0F;
	const float v01 = 35.0F;
	const float v02 = 0.0F;
	const float v03 = -35.0F;
	const float v04 = -70.0F;
	const float bottom = -105.0F;
	const float top = 75.0F;
	const float h00 = -140.0F;
	const float h01 = -105.0F;
	const float h02 = -70.0F;
	const float h03 = -35.0F;
	const float h04 = 0.0F;
	const float h05 = 35.0F;
	const float h06 = 70.0F;
	const float h07 = 105.0F;
	const float h08 = 140.0F;

    /// <summary>
    /// Order here is pools first, then every state's actions and follow-up state, and last the
    /// think table that chooses attacks from Wait.
    /// </summary>
    protected override void Awake() {
		base.Awake();

		// Difficulty taken from the system manager; removeGhosts copies it onto each homing
		// bullet.
		this.level = SystemManager.Instance.bossLevel;

		this.chainPool = new ObjectPool(this.BulletChain);
		this.swordPool = new ObjectPool(this.BulletSword);
		this.swordPoolB = new ObjectPool(this.BulletSword);
		this.ghostPool = new ObjectPool(this.BulletGhost);
		this.homingPool = new ObjectPool(this.BulletHoming);
		this.boomerangPool = new ObjectPool(this.BulletBoomerang);

		this.cogOffset = COG;
		// Automatic death is off, so dying goes through onDie and the Die state, which ends in
		// finishBossDie.
		this.autoDieDisabled = true;
		this.isNoTerrainHit = true;

		this.createStateHash<EOState>(ref stateHashes);

		this.createState((int)EOState.Appear)
			.add(new PlayAnimation(AnimationHashes.Appear))
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.Wait);
			});

		// Hide picks a new wait target and then leads into AttackBStart, which moves the boss
		// above the player.
		this.createState((int)EOState.Hide)
			.addSetupEvent(() => {
				this.initLerp();
			})
			.add(new RequestSE(0, 9))
			.add(new PlayAnimation(AnimationHashes.Hide))
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.AttackBStart);
			});

		{
			// Each sword entry is four floats: x, y, a zero, and an angle written as a multiple of
			// π through FloatExtensions.pi. This layout puts five swords on the bottom edge, all
			// at pi(0.5F).
			float[] works = new float[]{
				h00, bottom, 0, FloatExtensions.pi(0.5F),
				v04, bottom, 0, FloatExtensions.pi(0.5F),
				v02, bottom, 0, FloatExtensions.pi(0.5F),
				v00, bottom, 0, FloatExtensions.pi(0.5F),
				h08, bottom, 0, FloatExtensions.pi(0.5F),
			};

			this.createAttackA(EOState.AttackA_EasyPatternA, works, 80.0F);
		}
		{
			// Three swords on each side edge; left entries use angle 0 and right entries pi(1.0F),
			// so the two sides are opposite.
			float[] works = new float[]{
				left, 70.0F, 0.0F, 0.0F,
				left, 0.0F, 0.0F, 0.0F,
				left, -70.0F, 0.0F, 0.0F,
				right, 70.0F, 0.0F, FloatExtensions.pi(1.0F),
				right, 0.0F, 0.0F, FloatExtensions.pi(1.0F),
				right, -70.0F, 0.0F, FloatExtensions.pi(1.0F),
			};
			this.createAttackA(EOState.AttackA_EasyPatternB, works, 80.0F);
		}
		{
			// Five swords on the top edge with negative angles between pi(-0.75F) and pi(-0.25F).
			float[] works = new float[]{
				h00, top, 0, FloatExtensions.pi(-0.25F),
				h01, top, 0, FloatExtensions.pi(-0.75F),	// - 2.35F
				v02, top, 0, FloatExtensions.pi(-0.5F),
				h07, top, 0, FloatExtensions.pi(-0.75F),
				h08, top, 0, FloatExtensions.pi(-0.25F),
			};
			this.createAttackA(EOState.AttackA_NormalPatternA, works, 80.0F);
		}
		{
			float[] works = new float[]{
				right, 35.0F, 0.0F, FloatExtensions.pi(1.0F),
				right, -35.0F, 0.0F, FloatExtensions.pi(1.0F),
				left, 70.0F, 0.0F, 0.0F,
				left, 0.0F, 0.0F, 0.0F,
				left, -70.0F, 0.0F, 0.0F,
			};
			this.createAttackA(EOState.AttackA_NormalPatternB, works, 80.0F);
		}
		{
			// A fan along the bottom: x rises by 35 from -70 to 70 while the angle drops by
			// pi(0.125F) from pi(0.75F) to pi(0.25F).
			float[] works = new float[]{
				v04, bottom, 0, FloatExtensions.pi(0.75F),
				-35.0F, bottom, 0, FloatExtensions.pi(0.625F),
				v02, bottom, 0, FloatExtensions.pi(0.5F),
				35.0F, bottom, 0, FloatExtensions.pi(0.375F),
				v00, bottom, 0, FloatExtensions.pi(0.25F),
			};
			this.createAttackA(EOState.AttackA_NormalPatternC, works, 80.0F);
		}
		{
			float[] works = new float[]{
				left, 70.0F, 0.0F, 0.0F,
				left, 0.0F, 0.0F, 0.0F,
				left, -70.0F, 0.0F, 0.0F,
				h00, bottom, 0, FloatExtensions.pi(0.5F),
				v04, bottom, 0, FloatExtensions.pi(0.5F),
				v02, bottom, 0, FloatExtensions.pi(0.5F),
				v00, bottom, 0, FloatExtensions.pi(0.5F),
				h08, bottom, 0, FloatExtensions.pi(0.5F),
				right, 35.0F, 0.0F, FloatExtensions.pi(1.0F),
				right, -35.0F, 0.0F, FloatExtensions.pi(1.0F),
			};
			// The largest layout, ten swords drawn from the left, bottom and right groups, and the
			// only one given 110 instead of 80 as duration.
			this.createAttackA(EOState.AttackA_HardPatternA, works, 110);
		}
		{
			float[] works = new float[]{
				right, 35.0F, 0.0F, FloatExtensions.pi(1.0F),
				right, 0.0F, 0.0F, FloatExtensions.pi(1.0F),
				right, -35.0F, 0.0F, FloatExtensions.pi(1.0F),
				right, -70.0F, 0.0F, FloatExtensions.pi(1.0F),
				left, 70.0F, 0.0F, 0.0F,
				left, 35.0F, 0.0F, 0.0F,
				left, 0.0F, 0.0F, 0.0F,
				left, -35.0F, 0.0F, 0.0F,
			};
			this.createAttackA(EOState.AttackA_HardPatternB, works, 80.0F);
		}
		{
			float[] works = new float[]{
				right, -70.0F, 0.0F, FloatExtensions.pi(1.0F),
				left, 70.0F, 0.0F, 0.0F,
				0.0F, bottom, 0, FloatExtensions.pi(0.5F),
				left, 35.0F, 0.0F, 0.0F,
				right, -35.0F, 0.0F, FloatExtensions.pi(1.0F),
				left, 0.0F, 0.0F, 0.0F,
				-35, bottom, 0, FloatExtensions.pi(0.5F),
				right, 35.0F, 0.0F, FloatExtensions.pi(1.0F),
			};
			this.createAttackA(EOState.AttackA_HardPatternC, works, 80.0F);
		}
		// Shared follow-up for every AttackA pattern built by createAttackA.
		this.createState((int)EOState.AttackAEnd)
			.add(new PlayAnimation(AnimationHashes.AttackAEnd))
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.Wait);
			});

		// Spawns every chain pattern, then goes through Hide into the B drop, whose finalizer
		// clears these chains.
		this.createState((int)EOState.ComboChain_Tackle)
			.add(new RequestSE(0, 7))
			.add(new app.ghostking.action.CreateChain(CreateChain.Pattern.All))
			.add(new PlayAnimation(AnimationHashes.AttackA))
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.Hide);
			});
		// Spawns only horizontal chains, then runs NormalPatternC, whose createAttackA finalizer
		// clears them.
		this.createState((int)EOState.ComboChain_Sword)
			.add(new RequestSE(0, 7))
			.add(new app.ghostking.action.CreateChain(CreateChain.Pattern.Horizontal))
			.add(new PlayAnimation(AnimationHashes.AttackA))
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.AttackA_NormalPatternC);
			});

		this.createState((int)EOState.AttackBStart)
			.add(new RequestSE(0, 8))
			.addSetupEvent(() => {
				// Places the boss at the player's current x and height 60, the start point of the
				// straight move in AttackB.
				this.position = new Vector3(this.playerPosition.x, 60.0F, 0.0F);
			})
			.add(new PlayAnimation(AnimationHashes.AttackBStart))
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.AttackB);
			});
		this.createState((int)EOState.AttackB)
			.addSetupEvent(() => {
				// A fixed direction, unlike the D dashes, which aim at the player each time.
				this.moveDirection = -FloatExtensions.pi(0.5F);
			})
			.add(new MoveStraight(3.0F.block(), 10.0F))
			.add(new PlayAnimation(AnimationHashes.AttackB){noWaitFinish = true})
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.AttackBEnd);
			})
			.addFinalizer(() => {
				// Picks a new wait target from where the drop ended and clears chains left by
				// ComboChain_Tackle.
				this.finalizeAttackB(); 
			});
		this.createState((int)EOState.AttackBEnd)
			.add(new RequestSE(0, 10))
			.add(new RequestCameraShake())
			.add(new RequestCollision(3))
			.add(new PlayAnimation(AnimationHashes.AttackBEnd))
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.Wait);
			});

		this.createState((int)EOState.AttackCStart)
			.add(new RequestSE(0, 5))
			.add(new PlayAnimation(AnimationHashes.AttackCStart))
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.AttackC);
			});
		this.createState((int)EOState.AttackC)
			.add(new PlayAnimation(AnimationHashes.AttackC){always = true})
			.add(new Timer(60.0F))
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.AttackCEnd);
			});
		this.createState((int)EOState.AttackCEnd)
			.add(new RequestSE(0, 6))
			.add(new RequestCollision(4))
			.add(new RequestCameraShake())
			.add(new RequestEffect(0))
			.add(new PlayAnimation(AnimationHashes.AttackCEnd))
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.Wait);
			});

		{
			// Charge-up for the dash attack: the start and loop animations and a 120 timer run as
			// one Sequence beside an effect and a camera shake.
			var sequence = new Sequence()
				.add(new PlayAnimation(AnimationHashes.AttackDStart), false)
				.add(new PlayAnimation(AttackDStart_Loop), false)
				.add(new Timer(120.0F), true);

			this.createState((int)EOState.AttackDStart)
				.add(new RequestSE(0, 1))
				.add(new RequestEffect(1, true))
				.add(new RequestCameraShake(1.0F, 0.2F){always = true})
				.add(sequence)
				.addThinkFinishedEvent(() => {
					this.setState((int)EOState.AttackDStart_End);
				});
		}
		this.createState((int)EOState.AttackDStart_End)
			.add(new PlayAnimation(AttackDStart_End))
			.add(new Timer(60.0F))
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.AttackD_00);
			});
		// First of three dashes; each dash's setup aims at the player's position at that moment,
		// so later dashes follow the player's movement.
		this.createState((int)EOState.AttackD_00)
			.addSetupEvent(() => {
				this.moveDirection = this.playerPosition.subtract(this.position).radZ();
			})
			.add(new RequestSE(0, 0))
			.add(new PlayAnimation(AttackD_00))
			.add(new RequestCollision(5))
			.add(new MoveStraight(2.0F.block(), 8.0F))
			.add(new RequestCameraShake())
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.AttackD_01);
			});
		this.createState((int)EOState.AttackD_01)
			.addSetupEvent(() => {
				this.moveDirection = this.playerPosition.subtract(this.position).radZ();
			})
			.add(new RequestSE(0, 0))
			.add(new MoveStraight(2.0F.block(), 8.0F))
			.add(new PlayAnimation(AttackD_01))
			.add(new RequestCollision(5))
			.add(new RequestCameraShake())
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.AttackD_02);
			});
		{
			var sequence = new Sequence()
				.add(new Timer(6), false)
				.add(new RequestEffect(2), false);

			this.createState((int)EOState.AttackD_02)
				.addSetupEvent(() => {
					this.moveDirection = this.playerPosition.subtract(this.position).radZ();
				})
				.add(sequence)
				.add(new RequestSE(0, 12))
				.add(new MoveStraight(2.0F.block(), 8.0F))
				.add(new PlayAnimation(AttackD_02))
				.add(new RequestCollision(5))
				.add(new RequestCameraShake(5.0F, 0.4F))
				.addThinkFinishedEvent(() => {
					this.setState((int)EOState.Wait);
				})
				.addFinalizer(() => {
					this.finishAttackD();
				});
		}
		this.createState((int)EOState.AttackEStart)
			.add(new RequestSE(0, 2))
			.add(new PlayAnimation(AnimationHashes.AttackAStart))
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.AttackE);
			});
		{
			// Ghost entries are three floats: x, y and angle. Right-side ghosts mirror the left
			// ones in x and use pi(1.0F) instead of 0.
			float[] works = new float[]{
				-90, 35, 0,
				-125, -25, 0,
				-90, -75, 0,

				90, 35, FloatExtensions.pi(1.0F),
				125, -25, FloatExtensions.pi(1.0F),
				90, -75, FloatExtensions.pi(1.0F),
			};
			this.createState((int)EOState.AttackE)
				.add(new PlayAnimation(AnimationHashes.AttackA))
				.add(new CreateGhost(works))
				.addThinkFinishedEvent(() => {
					this.setState((int)EOState.AttackEEnd);
				});
		}
		this.createState((int)EOState.AttackEEnd)
			.add(new PlayAnimation(AnimationHashes.AttackAEnd))
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.Wait);
			});

		{
			var sequence = new Sequence()
				.add(new RequestSE(0, 2), false)
				.add(new PlayAnimation(AnimationHashes.AttackAStart), false)
				.add(new PlayAnimation(AnimationHashes.AttackA){noWaitFinish = true}, false)
				.add(new CreateBoomerang(), true)
				.add(new Timer(120.0F), true);
			// Built like createAttackA but fires a boomerang instead of swords; its finalizer also
			// clears chains.
			this.createState((int)EOState.AttackFStart)
				.add(sequence)
				.add(new RequestSE(0, 2))
				.addThinkFinishedEvent(() => {
					this.setState((int)EOState.AttackFEnd);
				})
				.addFinalizer(() => {
					this.removeChains();
				});
		}
		this.createState((int)EOState.AttackFEnd)
			.add(new PlayAnimation(AnimationHashes.AttackAEnd))
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.Wait);
			});

		// Hub state: setupWait sets the think interval, and updateWait moves the boss and asks the
		// think table for the next attack.
		this.createState((int)EOState.Wait)
			.addSetupEvent(() => {
				this.setupWait();
			})
			.add(new PlayAnimation(AnimationHashes.Wait){noAutoFinish = true})
			.addThinkEvent(() => {
				this.updateWait();
			});
		// Clears chains on entry, waits out a 120 timer, and picks a new wait target before
		// returning to Wait.
		this.createState((int)EOState.Damage)
			.addSetupEvent(() => {
				this.setupDamage();
			})
			.add(new PlayAnimation(AnimationHashes.Damage){always = true})
			.add(new Timer(120.0F))
			.addFinalizer(() => {
				this.initLerp();
			})
			.addThinkFinishedEvent(() => {
				this.setState(State.Wait);
			});
			
		// Chains and the after-image effect stop on entering Die; finishBossDie runs when the Die
		// state's think finishes.
		this.createState((int)EOState.Die)
			.addSetupEvent(() => {
				this.removeChains();
				this.AfterImager.stop();
			})
			.add(new PlayAnimation(AnimationHashes.Die))
			.addThinkFinishedEvent(this.finishBossDie);

		this.setupThink();
	}
    /// <summary>
    /// On top of base death handling, forces the Die state and sets the boss achievement flag.
    /// </summary>
    protected override void onDie(GameModel owner) {
		base.onDie(owner);
		this.setState((int)EOState.Die);
		SystemManager.Instance.achievement.setAchievement(Achievement.Flag.SwampBoss);
	}
	private void finishAttackD() {
		this.initLerp();
	}
	private void setupDamage() {
		this.removeChains();
	}

	/// <summary>
	/// The shadow is requested and sized before Appear starts; initLerp then seeds the wait path
	/// from the spawn position.
	/// </summary>
	protected override void start() {
		base.start();
		this.requestShadow();
		this.shadow.setBaseSize(48.0F);
		this.shadow.setSize(1.0F);

		this.setState((int)EOState.Appear);

		this.initLerp();
		this.AfterImager.start();
	}
	/// <summary>
	/// Shared builder for every sword pattern. Start and attack animations, CreateSwords with the
	/// given layout and duration, and a 120 timer run as one Sequence; the state then goes to
	/// AttackAEnd, and its finalizer clears chains.
	/// </summary>
	private void createAttackA(EOState state, float[] works, float duration = 80.0F) {
		var sequence = new Sequence()
			.add(new PlayAnimation(AnimationHashes.AttackAStart), false)
			.add(new PlayAnimation(AnimationHashes.AttackA), false)
			.add(new CreateSwords(works, duration), true)
			.add(new Timer(120.0F), true);

		this.createState((int)state)
			.add(sequence)
			.add(new RequestSE(0, 2))
			.addThinkFinishedEvent(() => {
				this.setState((int)EOState.AttackAEnd);
			})
			.addFinalizer(() => {
				this.removeChains();
			});
	}

    /// <summary>
    /// Wait movement state: waitIndex is the current waypoint, and position eases from startPos to
    /// endPos as lerpRate goes from 0 to 1.
    /// </summary>
    int waitIndex {get;set;}
	Vector3 startPos {get;set;}
	Vector3 endPos {get;set;}
	float lerpRate {get;set;}
	private void finalizeAttackB() {
		this.initLerp();
		this.removeChains();
	}
	private void setupWait() {
		var level = this.getThinkLevel();
		this.thinkTable.level = level;

		// Level 2 gets a 30 think timer rather than 60.
		if (level == 2) {
			this.thinkTable.setThinkTimer(30.0F); 
		} else {
			this.thinkTable.setThinkTimer(60.0F); 
		}
	}

	/// <summary>
	/// Chooses one of four waypoints at random. A roll equal to the last index is bumped to the
	/// next one, wrapping 4 to 0. Example: last index 3, roll 3, bumped to 4, wrapped to 0.
	/// </summary>
	private void initLerp() {
		var index = AppRandom.range(AppRandom.freeRandom, 0, 4);
		if (index == waitIndex) {
			index += 1;
			if (index == 4) {
				index = 0;
			}
		}
		this.waitIndex = index;

		var endPoses = new Vector3[]{
			new Vector3(0.0F, -40.0F, 0.0F),
			new Vector3(0.0F, -120.0F, 0.0F),
			new Vector3(130.0F, -60.0F, 0.0F),
			new Vector3(-130.0F, -60.0F, 0.0F),
		};
		// Starts from the current position, so each call after an attack eases from where that
		// attack left the boss.
		this.startPos = this.position;
		this.endPos = endPoses[waitIndex];
		this.lerpRate = 0.0F;
	}
	private void updateWait() {
		// At 0.01 per unit of deltaTime the rate reaches 1 after 100 units; initLerp then picks
		// the next waypoint and resets the rate to 0.
		this.lerpRate += 0.01F * deltaTime;
		if (lerpRate >= 1.0F) {
			this.initLerp();
		}
		
		this.position = Vector3.Lerp(this.startPos, this.endPos, EasingLerps.EasingLerp(EasingLerps.EasingLerpsType.Quad, EasingLerps.EasingInOutType.EaseInOut, this.lerpRate));

		// The think timer only advances while in Wait; once the manager is thinkable, execute
		// chooses the next state.
		this.thinkTable.updateThinkTimer(this.deltaTime);
		if (this.thinkTable.isThinkable == true) {
			this.thinkTable.execute();
		}
	}

	/// <summary>
	/// Counts ghostTimer down; removeGhosts runs once as it crosses zero, since the timer is no
	/// longer positive after that.
	/// </summary>
	protected override void Update() {
		base.Update();
		if (this.ghostTimer > 0.0F) {
			this.ghostTimer -= this.deltaTime;
			if (this.ghostTimer <= 0.0F) {
				this.removeGhosts();
			}
		}
	}
    protected override void LateUpdate() {
		base.LateUpdate();
		if (this.shadow != null) {
			this.shadow.transform.position = this.position;
		}

		this.flipSplite(false);
		if (this.isTempStatus(CharacterTempStatus.DieTriggered) == true) {
			this.subStatus(CharacterStatus.DieEnd);
		}

		// Runs every frame in every state, unlike updateThinkTimer, which only runs in Wait.
		this.thinkTable.update(this.deltaTime);
    }
    private app.think.Manager thinkTable {get;set;}
	/// <summary>
	/// Each think State names an EOState and a timer ID. All sword patterns and ComboChain_Sword
	/// share timerID 0, and Hide and ComboChain_Tackle share 1. C, D, E and F each get their own ID
	/// with 600 instead of 300.
	/// </summary>
	private void setupThink() {
		this.thinkTable = new app.think.Manager(this);
		
		var easyWork00 = new app.think.State((int)EOState.AttackA_EasyPatternA)
			.timer(timerID:0, time: 300);
		var easyWork01 = new app.think.State((int)EOState.AttackA_EasyPatternB)
			.timer(timerID:0, time: 300);

		var normalWork00 = new app.think.State((int)EOState.AttackA_NormalPatternA)
			.timer(timerID:0, time: 300);
		var normalWork01 = new app.think.State((int)EOState.AttackA_NormalPatternB)
			.timer(timerID:0, time: 300);
		var normalWork02 = new app.think.State((int)EOState.AttackA_NormalPatternC)
			.timer(timerID:0, time: 300);

		var hardWork00 = new app.think.State((int)EOState.AttackA_HardPatternA)
			.timer(timerID:0, time: 300);
		var hardWork01 = new app.think.State((int)EOState.AttackA_HardPatternB)
			.timer(timerID:0, time: 300);
		var hardWork02 = new app.think.State((int)EOState.AttackA_HardPatternC)
			.timer(timerID:0, time: 300);

		var ConboWork00 = new app.think.State((int)EOState.ComboChain_Sword)
			.timer(timerID:0, time: 300);

		var HideWork00 = new app.think.State((int)EOState.Hide)
			.timer(timerID:1, time: 300);
		var ConboWork01 = new app.think.State((int)EOState.ComboChain_Tackle)
			.timer(timerID:1, time: 300);

		var AttackC00 = new app.think.State((int)EOState.AttackCStart)
			.timer(timerID:2, time: 600);
		var AttackD00 = new app.think.State((int)EOState.AttackDStart)
			.timer(timerID:3, time: 600);
		var AttackE00 = new app.think.State((int)EOState.AttackEStart)
			.timer(timerID:4, time: 600);
		var AttackF00 = new app.think.State((int)EOState.AttackFStart)
			.timer(timerID:5, time: 600);

		// One weighted table per level 0, 1 and 2, matching the level setupWait assigns; level 1
		// weights total 450, with AttackC and AttackF at 100 each.
		var defaultPattern = new app.think.Random()
			.level<app.think.Random>(0)
			.add(easyWork00, 50.0F)
			.add(easyWork01, 50.0F)
			.add(HideWork00, 50.0F);

		var middlePattern = new app.think.Random()
			.level<app.think.Random>(1)
			.add(normalWork00, 50.0F)
			.add(normalWork01, 50.0F)
			.add(normalWork02, 50.0F)
			.add(HideWork00, 50.0F)
			.add(AttackC00, 100.0F)
			.add(AttackF00, 100.0F)
			.add(AttackE00, 50.0F);

		// Hard weights total 700, and the dash attack and the tackle combo carry 200 each.
		var hardPattern = new app.think.Random()
			.level<app.think.Random>(2)
			.add(hardWork00, 50.0F)
			.add(hardWork01, 50.0F)
			.add(hardWork02, 50.0F)
			.add(ConboWork00, 50.0F)
			.add(AttackC00, 50.0F)
			.add(AttackF00, 50.0F)
			.add(AttackD00, 200.0F)
			.add(ConboWork01, 200.0F);

		//初期状態
		defaultPattern.next(middlePattern).next(hardPattern);
		// Only defaultPattern is added here; the other two tables are linked behind it through
		// next.
		thinkTable.add(defaultPattern);
	}
}
}
