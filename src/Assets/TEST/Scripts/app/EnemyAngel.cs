/*
 * Drives an enemy through a state machine whose states are built in Awake as chains of actions,
 * each handing off to the next state from a finish event. start enters Wait. While the player is
 * found, updateWait asks for Enemy.State.Run once the player is 5 or more blocks away. Otherwise
 * it starts one of three attack patterns each time attackTimer reaches 30: A fires three straight
 * bullets, B fires five homing bullets backwards, and C makes two eased dashes with collision.
 * Bullets come from two pools that Awake creates only when GameManager.Instance exists. Death runs
 * through onDie, the Die state and finishDie.
 */
using UnityEngine;

namespace app {
	//天使
	public class EnemyAngel : Enemy {

		//--------------------------------------------------
		// 定数

		/// <summary>ステータスタイプ</summary>
		private enum EOState {
			/// <summary>
			/// Each member's integer value is the index handed to createState and setState, so the
			/// states registered in Awake and the transitions all rely on this order.
			/// </summary>
			Wait,
			Damage,
			Run,
			Die,
			AttackAStart,
			AttackA,
			AttackA_01,
			AttackA_02,
			AttackBStart,
			AttackB,
			AttackBEnd,
			AttackCStart,
			AttackC,
			AttackC_01,
			AttackCEnd
		}

		//--------------------------------------------------
		// プロパティ

		private app.ObjectPool bulletStraightPool { get; set; }	//弾直進プール
		/// <summary>
		/// Built in Awake from Bullets[1]; createBullet2 draws BulletAngelHoming instances from it,
		/// as bulletStraightPool does for createBullet from Bullets[0].
		/// </summary>
		private app.ObjectPool bulletHomingPool { get; set; }	//弾誘導プール

		//--------------------------------------------------
		// 処理

		/// <summary>初期化</summary>
		protected override void Awake() {
			base.Awake();
			this.cogOffset = 32.0f;
			this.autoDieDisabled = true;

			// The state list is created from EOState before any createState call, so every index
			// below refers to this enum.
			this.createStateList<EOState>();

			//停止
			this.createState((int)EOState.Wait)
				.add(new app.gamemodel.action.PlayAnimation(AnimationHashes.Wait) { noAutoFinish = true })
				.addThinkEvent(this.updateWait);

			//ダメージ
			this.createState((int)EOState.Damage)
				.add(new app.gamemodel.action.PlayAnimation(AnimationHashes.Damage))
				.add(new app.gamemodel.action.Timer(120.0f))
				.addThinkFinishedEvent(() => {
					// Clearing the timer means that after a hit, Wait must count a full 30 again
					// before it can choose another attack.
					this.attackTimer = 0.0f;
					setState(EOState.Wait);
				});

			//走り中
			var run = this.createState((int)EOState.Run)
				.addSetupEvent(this.updateRun)
				.add(new app.gamemodel.action.PlayAnimation(AnimationHashes.Run) { always = true });

			// All three animation slots get the Run hash, with a distance of 3 blocks. updateRun
			// is both the setup and the think event, so targetPos points at the player as soon as
			// the state is entered.
			run.add(new app.enemy.action.Chase((AnimationHashes.Run, AnimationHashes.Run, AnimationHashes.Run), Extentions.block(3.0f)) { singleAnimation = true })
				.addThinkEvent(this.updateRun)
				.addThinkFinishedEvent(() => { setState(EOState.Wait); });

			//死亡
			this.createState((int)EOState.Die)
				.add(new app.gamemodel.action.PlayAnimation(AnimationHashes.Die))
				.add(new app.gamemodel.action.Timer(120.0f))
				.addThinkFinishedEvent(this.finishDie);

			//攻撃A開始
			this.createState((int)EOState.AttackAStart)
				.add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.AttackStart))
				.add(this.setupTargetDirection)
				.add(new app.gamemodel.action.PlayAnimation(AnimationHashes.AttackAStart))
				.add(new app.gamemodel.action.Timer(40.0f))
				.addThinkFinishedEvent(() => {
					// AttackAStart holds for a 40-unit wind-up, facing the target, before the
					// first shot state.
					setState(EOState.AttackA);
				});

			//攻撃A
			this.createAttackB((int)EOState.AttackA, (int)EOState.AttackA_01);
			// Despite its name, createAttackB builds the attack A shot states, chained AttackA →
			// AttackA_01 → AttackA_02 → Wait, for three straight bullets in a row.
			this.createAttackB((int)EOState.AttackA_01, (int)EOState.AttackA_02);
			this.createAttackB((int)EOState.AttackA_02, (int)EOState.Wait);

			//攻撃B開始
			this.createState((int)EOState.AttackBStart)
				.add(this.setupTargetDirection)
				.add(new app.gamemodel.action.PlayAnimation(AnimationHashes.AttackBStart))
				.add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.AttackStart))
				.wait(40.0f)
				.addThinkFinishedEvent(() => { setState(EOState.AttackB); });

			//攻撃B
			app.gamemodel.action.Sequence shot = new app.gamemodel.action.Sequence()
				.add(this.createBullet2)
				.add(new app.gamemodel.action.RequestCommonSE(3, 8))
				.wait(20.0f)
				.add(this.createBullet2)
				.add(new app.gamemodel.action.RequestCommonSE(3, 8))
				.wait(20.0f)
				.add(this.createBullet2)
				.add(new app.gamemodel.action.RequestCommonSE(3, 8))
				.wait(20.0f)
				.add(this.createBullet2)
				.add(new app.gamemodel.action.RequestCommonSE(3, 8))
				.wait(20.0f)
				.add(this.createBullet2)
				.add(new app.gamemodel.action.RequestCommonSE(3, 8));

			// The shot sequence is added next to the animation. It fires five homing bullets, each
			// with a sound effect, spaced by 20-unit waits, so 80 units pass between the first and
			// last shot.
			this.createState((int)EOState.AttackB)
				.add(this.setupTargetDirection)
				.add(shot)
				.add(new app.gamemodel.action.PlayAnimation(AnimationHashes.AttackB))
				.add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.Attack))
				.addThinkFinishedEvent(() => {
					// After B comes a 20-unit recovery state, then Wait.
					setState(EOState.AttackBEnd);
				});

			//攻撃B終了
			this.createState((int)EOState.AttackBEnd)
				.add(this.setupTargetDirection)
				.add(new app.gamemodel.action.PlayAnimation(AnimationHashes.AttackBEnd))
				.add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.AttackStart))
				.wait(20.0f)
				.addThinkFinishedEvent(() => { setState(EOState.Wait); });

			//攻撃C開始
			this.createState((int)EOState.AttackCStart)
				.add(this.setupTargetDirection)
				.add(new app.gamemodel.action.PlayAnimation(AnimationHashes.AttackCStart))
				.add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.AttackStart))
				.wait(40.0f)
				.addThinkFinishedEvent(() => { setState(EOState.AttackC); });

			//攻撃C
			this.createAttackC((int)EOState.AttackC, (int)EOState.AttackC_01);
			// Two dash states run back to back, AttackC → AttackC_01 → AttackCEnd, for a double
			// lunge.
			this.createAttackC((int)EOState.AttackC_01, (int)EOState.AttackCEnd);

			//攻撃C終了
			this.createState((int)EOState.AttackCEnd)
				.add(this.setupTargetDirection)
				.add(new app.gamemodel.action.PlayAnimation(AnimationHashes.AttackCEnd))
				.wait(20.0f)
				.addThinkFinishedEvent(() => { setState(EOState.Wait); });

			// Both pools are created only when GameManager.Instance exists, and both use
			// GameManager.temp as their parent.
			if(app.manager.GameManager.Instance != null) {
				this.bulletStraightPool = new ObjectPool(this.Bullets[0], app.manager.GameManager.temp);
				this.bulletHomingPool = new ObjectPool(this.Bullets[1], app.manager.GameManager.temp);
			}
		}

		//攻撃A作成
		private void createAttackB(int state, int nextState) {
			// Each call registers one state. nextState is captured by the finish lambda, which is
			// how the three A states chain to each other.
			this.createState(state)
				.add(this.setupTargetDirection)
				.add(new app.gamemodel.action.PlayAnimation(AnimationHashes.AttackA))
				.add(this.createBullet)
				.add(new app.gamemodel.action.RequestCommonSE(3, 13))
				.add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.Attack))
				.addThinkFinishedEvent(() => {
					setState(nextState);
				});
		}

		//攻撃C作成
		private void createAttackC(int state, int nextState) {
			// A dash state with the PressOff temp status, a sound effect, and a 3-block straight
			// move over 20 units with Quint in-out easing. Collision is requested with always set,
			// so it stays active alongside the move.
			app.gamemodel.action.State attackC = this.createState(state)
				.add(this.setupTargetDirection)
				.add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.PressOff))
				.add(new app.gamemodel.action.PlayAnimation(AnimationHashes.AttackC))
				.add(new app.gamemodel.action.RequestCommonSE(3, 2))
				.add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.Attack))
				.add(new app.gamemodel.action.MoveStraight(Extentions.block(3.0f), 20.0f) { useEasing = true, easing = EasingLerps.EasingInOutType.Quint });

			attackC.add(new app.gamemodel.action.RequestCollision(1) { always = true })
				.addThinkFinishedEvent(() => {
					setState(nextState);
				});
		}

		/// <summary>弾を生成する</summary>
		private void createBullet() {
			// request can give null; the shot is then skipped and the attack state goes on as
			// normal.
			app.bullet.BulletStraight bullet = this.bulletStraightPool.request<app.bullet.BulletStraight>(app.manager.GameManager.temp);
			if(bullet == null) { return; }

			bullet.level = this.level;
			bullet.owner = this;
			bullet.position = cog;
			// Straight bullets fly along the enemy's facing, which setupTargetDirection set at the
			// start of the state.
			bullet.rotationZ = bullet.moveDirection = this.moveDirection;
		}

		/// <summary>弾を生成する(誘導弾)</summary>
		private void createBullet2() {
			app.bullet.BulletAngelHoming bullet = this.bulletHomingPool.request<app.bullet.BulletAngelHoming>(app.manager.GameManager.temp);
			if(bullet == null) { return; }

			bullet.level = this.level;
			bullet.owner = this;
			bullet.position = cog;
			// Adding π fires the homing bullet the opposite way from the facing. For example,
			// facing 0 rad gives a launch angle of π.
			bullet.rotationZ = bullet.moveDirection = (this.moveDirection + Mathf.PI);
		}

		/// <summary>死亡時の処理</summary>
		protected override void onDie(GameModel owner) {
			// The base handles death first, then the Die state plays its animation and a 120-unit
			// timer before finishDie.
			base.onDie(owner);
			this.setState(EOState.Die);
		}

		/// <summary>消えた時の処理</summary>
		private void finishDie() {
			// DieEnd is added first. A treasure box seeded from randomSeed is dropped in every
			// mode except Arena, and then the death effect is requested.
			this.addStatus(Character.CharacterStatus.DieEnd);
			if(app.manager.GameManager.Instance.Mode != manager.GameManager.GameMode.Arena) {
				app.manager.GameManager.Instance.generateTreasureBoxUnique(this.position, this.randomSeed);
			}
			this.requestDieEffect();
		}

		//追跡中の更新
		private void updateRun() {
			// When the player is lost, the chase stops and Enemy.State.Wait is requested.
			if(!this.isFind) {
				setState(Enemy.State.Wait);
				return;
			}

			this.targetPos = this.playerPosition;
			// The attack timer keeps counting during the chase, so an attack can follow soon after
			// the enemy returns to Wait.
			this.attackTimer += this.deltaTime;
		}

		//停止中の更新
		private void updateWait() {
			if(!this.isFind) { return; }

			//プレイヤーが離れたら追う
			if(this.getPlayerDistance() >= Extentions.block(5.0f)) {
				// The chase starts at a distance of 5 blocks or more; closer than that, the timer
				// logic runs.
				setState(Enemy.State.Run);
				return;
			}

			//攻撃タイマーを進める
			this.attackTimer += this.deltaTime;
			// After 30 units the timer resets and a pattern is drawn. If check(p) is true with
			// probability p, A has 0.33, B has 0.67 × 0.5 ≈ 0.335, and C takes the remaining ≈
			// 0.335.
			if(this.attackTimer >= 30.0f) {
				this.attackTimer = 0.0f;
				if(AppRandom.check(AppRandom.freeRandom, 0.33f)) {
					setState(EOState.AttackAStart);
				}else if(AppRandom.check(AppRandom.freeRandom, 0.5f)) {
					setState(EOState.AttackBStart);
				}else {
					setState(EOState.AttackCStart);
				}
			}
		}

		/// <summary>開始</summary>
		protected override void start() {
			// A shadow with a base size of 48 is set up before the first state, so LateUpdate has
			// one to move.
			base.start();
			this.requestShadow();
			this.shadow.setBaseSize(48.0f);
			this.shadow.setSize(1.0f);
			setState(EOState.Wait);
		}

		/// <summary>ループの最後</summary>
		protected override void LateUpdate() {
			// Each frame the shadow is moved to the enemy's position. Then, while the DieTriggered
			// temp status is set, DieEnd is removed again.
			base.LateUpdate();
			if(this.shadow != null) {
				this.shadow.transform.position = this.position;
			}

			//死亡終了をキャンセル
			if(this.isTempStatus(CharacterTempStatus.DieTriggered)) { this.subStatus(CharacterStatus.DieEnd); }
		}
	}
}
