/*
 * Runs a melee enemy through four states that Awake builds once: Wait, Damage, Attack and Run.
 * While the player is found, Wait and Run both add deltaTime to attackTimer. Once the timer passes
 * 120, the enemy switches to Attack. Wait hands over to Run when the player is farther than
 * ChaseRange plus half a block. Attack raises the move speed each frame, and when it finishes it
 * returns to Wait with the timer at 0.
 */
using UnityEngine;
using app.gamemodel.action;
using app.character.action;
using app.enemy.action;
using Chase = app.enemy.action.Chase;

namespace app
{
	public class EnemyZombie : Enemy
	{
		#region プロパティ
		int roomIndex { get; set; }
		StageGenerator.Room room { get; set; }
		#endregion
		#region メソッド
		protected override void Awake()
		{
			base.Awake();
			createStateList<State>();

			// 待機
			var st = createState((int)State.Wait);
			st.add(new PlayAnimation3(MultiAnimationHashes.Wait) { noAutoFinish = true });
			st.addThinkEvent(updateWait);

			// 被ダメ
			st = createState((int)State.Damage);
			st.add(new PlayAnimation3(MultiAnimationHashes.Damage));
			st.add(new Timer(120));             // 硬直
			st.add(new ApplyKnockBack());
			st.addThinkFinishedEvent(() => { setState(State.Wait); });

			// 攻撃
			var seq = new Sequence();
			// This runs alongside the chase: after a 20 timer it requests collision 1, so the hit
			// lands partway into the attack.
			seq.add(new Timer(20), false);
			seq.add(new RequestCollision(1) { always = true }, false);

			st = createState((int)State.Attack);
			st.addThinkEvent(updateAttack);
			st.add(seq);
			st.add(new Chase(MultiAnimationHashes.Attack) { noWaitFinish = true, always = true });
			st.add(new Timer(60));			// 隙
			st.add(new AddTempStatus(Character.CharacterTempStatus.Attack, false));
			// Resetting attackTimer here means each new attack needs a fresh count past 120 in
			// Wait or Run.
			st.addThinkFinishedEvent(() => { setState(State.Wait); attackTimer = 0; });
			// Setting -1 on leaving Attack is the marker that updateAttack uses to reseed the
			// speed from param.MoveSpeed on the next attack.
			st.addFinalizer(() => { moveSpeedOW = -1; });

			// 追跡
			st = createState((int)State.Run);
			st.add(new Chase(MultiAnimationHashes.Run, param.ChaseRange.block()));
			st.addSetupEvent(() => { targetPos = playerPosition; } );
			st.addThinkEvent(updateRun);
			st.addThinkFinishedEvent(() => { setState(State.Wait); });
		}

		protected override void start()
		{
			base.start();
			room = gameManager.stagegenerator.getRoom(position);
		}

		void updateAttack()
		{
			targetPos = playerPosition;

			// A negative value means "not set yet", so the first attack frame starts from the
			// normal move speed.
			if (moveSpeedOW < 0)
				moveSpeedOW = param.MoveSpeed;

			// Speed grows by 0.05 per unit of deltaTime and is capped at 1.2. For example, 1.1
			// with deltaTime 4 becomes 1.3, which is then clamped to 1.2.
			moveSpeedOW += 0.05f * deltaTime;
			moveSpeedOW = moveSpeedOW.min(1.2f);
		}

		void updateRun()
		{
			if (!isFind)
			{
				setState(State.Wait);
				return;
			}

			targetPos = playerPosition;

			// 一定時間追跡したら攻撃
			attackTimer += deltaTime;
			// Run does not reset attackTimer, and Wait resets it only when the player is not
			// found, so time spent in both states adds to the same count.
			if (attackTimer <= 120)
				return;

			setState(State.Attack);
		}

		void updateWait()
		{
			if (!isFind)
			{
				// 発見されてないときは追跡できない
				attackTimer = 0;
				return;
			}

			// プレイヤーが遠い場合は、追跡
			if (getPlayerDistance() > (param.ChaseRange + 0.5f).block())
			{
				// attackTimer keeps its value when switching to Run, so the chase continues the
				// count toward the attack.
				setState(State.Run);
				return;
			}

			// プレイヤーが近いとき攻撃
			attackTimer += deltaTime;
			if (attackTimer <= 120)
				return;

			setState(State.Attack);
		}
		#endregion
	}
}
