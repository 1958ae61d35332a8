/*
 * Sets up a small ground enemy as a state machine that waits, chases the player, winds up and
 * attacks in two stages. Wait and Run are driven by think events that read isFind, the player
 * distance and attackTimer. The attack chain runs AttackWait, then Attack, then Attack2, and
 * returns to Wait with attackTimer reset. A throttled line check against the stage generator sets
 * isWall, which pushes Wait into Run and is also read by the Chase condition.
 */
using UnityEngine;
using app.character.action;
using app.enemy.action;
using app.gamemodel.action;
using app.gamemodel;
using app.manager;
using app.think;
using static app.Character;
using Easing = EasingLerps.EasingInOutType;
using Attack = app.Character.CharacterTempStatus;
using Chase = app.enemy.action.Chase;

namespace app
{
	public class EnemyIceMini : Enemy
	{
		/// <summary>
		/// Max is only a count and is never entered as a state.
		/// </summary>
		public enum EIState : int
		{
			Wait = 0,
			Damage,
			Run,
			Attack,
			AttackWait,
			Attack2,
			Max
		}

		protected bool	checkWall { get; set; }
		bool isWall { get; set; } = false;
		float wallCheckTimer { get; set; } = 0;
		/// <summary>
		/// Animator hashes for the second attack stage, passed together to PlayAnimation3.
		/// </summary>
		static readonly (int, int, int) Attack2 =
		(
			Animator.StringToHash("AttackR2"),
			Animator.StringToHash("AttackU2"),
			Animator.StringToHash("AttackD2")
		);
		bool noWall() => !isWall;
		/// <summary>
		/// Recomputes isWall at most once per 10 time units, since the timer is raised by 10 each
		/// time it runs out. The wall check uses the player-to-enemy distance divided into 16-unit
		/// steps: at a distance of 40 that gives 2 steps, while any distance under 16 gives 0 and
		/// clears isWall. Nothing in this class calls updateWall; EnemyIceMiniR calls it from
		/// Update.
		/// </summary>
		protected void updateWall()
		{
			wallCheckTimer -= deltaTime;
			if (wallCheckTimer <= 0)
			{
				wallCheckTimer += 10f;

				var length = GameManager.player.cog.lengthXY(cog);
				var div = (int)(length / 16.0f);
				if (GameManager.Instance.stagegenerator != null && div > 0)
					isWall = GameManager.Instance.stagegenerator.checkWall(GameManager.player.cog, cog, (int)div);
				else
					isWall = false;
			}
		}
		protected override void Awake()
		{
			base.Awake();

			this.createStateList<EIState>(-1);

			createState((int)EIState.Wait)
			.add(new PlayAnimation3(MultiAnimationHashes.Wait) { noAutoFinish = true })
			.addThinkEvent(this.updateWait);

			createState((int)EIState.Damage)//★Damage
			.add(new PlayAnimation3(MultiAnimationHashes.Damage))
			.add(new Timer(60))
			.add(new ApplyKnockBack())
			.addThinkFinishedEvent(() =>
			{
				this.setState(EIState.Wait);
			})
			;
			// After a 10-count timer, collision 1 is requested while the Attack state runs.
			var Attack2Timer = new Sequence()
			.add(new Timer(10), false)
			.add(new RequestCollision(1), false);

			createState((int)EIState.Attack)//★攻撃
			.add(new PlayAnimation3(MultiAnimationHashes.Attack))
			.add(Attack2Timer)
			.wait(20.0f)
			.add(new RequestCommonSE(3, 13))
			.add(new SetWeight(400.0f))
			.add(new AddTempStatus(Attack.Attack | Attack.NoKnockBack))
			.addThinkFinishedEvent(() =>
			{
				this.setState(EIState.Attack2);
			})
			;
			var Attack3Timer = new Sequence()
			.add(new Timer(10), false)
			.add(new RequestCollision(2), false);
			createState((int)EIState.Attack2)//★攻撃
			.add(new PlayAnimation3(Attack2))
			.add(Attack3Timer)
			.add(new RequestCommonSE(3, 13))
			.add(new SetWeight(400.0f))
			.add(new AddTempStatus(Attack.Attack | Attack.NoKnockBack))
			.addThinkFinishedEvent(() =>
			{
				this.setState(EIState.Wait);
				attackTimer = 0;
			})
			;
			// setAttackDirection is added after the setup event that stores the player position in
			// targetPos.
			createState((int)EIState.AttackWait)//*★攻撃前
			.add(new PlayAnimation3(MultiAnimationHashes.AttackStart))
			.addSetupEvent(() =>
			{
				//★1フレームだけ遅延
				targetPos = playerPosition;
			})
			.add(new Timer(24))
			.add(new SetWeight(400.0f))
			.add(new AddTempStatus(Attack.AttackStart | Attack.NoKnockBack))
			.addSetupEvent(setAttackDirection)
			.addThinkFinishedEvent(() =>
			{
				this.setState(EIState.Attack);
			})
			;

			// Chase uses noWall as its customCondition, so the isWall result feeds into how the
			// chase behaves.
			createState((int)EIState.Run)//*★移動
			.add(new Chase(MultiAnimationHashes.Run, Extentions.block(param.ChaseRange))
			{
				customCondition = noWall
			})
			.addSetupEvent(() =>
			{
				targetPos = playerPosition;
			})
			.addThinkEvent(this.updateRun)
			.addThinkFinishedEvent(() =>
			{
				this.setState(EIState.Wait);
			});
		}

		/// <summary>
		/// Losing sight of the player sends the enemy back to Wait. Otherwise attackTimer keeps
		/// rising while it runs, so an attack can start soon after it reaches Wait.
		/// </summary>
		void updateRun()
		{
			if (!isFind)
			{
				this.setState(EIState.Wait);
				return;
			}

			targetPos = playerPosition;
			attackTimer += deltaTime;
		}

		void updateWait()
		{
			if (!isFind) return;

			attackTimer += deltaTime;

			// The half-block margin keeps the threshold above the Chase range. For example, with a
			// ChaseRange of 3, Run starts only beyond 3.5 blocks. A wall between the enemy and the
			// player also forces Run, even at close range.
			if (getPlayerDistance() >= Extentions.block(param.ChaseRange + 0.5f) || isWall)
			{
				this.setState(EIState.Run);
			}
			else if(attackTimer >= param.AttackTiming)
			{
				this.setState(EIState.AttackWait);
			}
		}
	}
}
