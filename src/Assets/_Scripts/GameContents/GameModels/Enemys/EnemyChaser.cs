/*
 * Runs a chasing enemy that can be either a hostile or a pet. Wait chooses between Run, which
 * follows getTargetPosition, and an AttackWait wind-up that leads into a straight dash and then
 * AttackEnd. Update counts attackTimer down each frame, and finishAttack refills it with
 * param.AttackTiming as the cooldown between attacks. Pets rebuild Run with PetChaseRange in Start
 * and use randomised attackTimer values to pace their runs.
 */
using UnityEngine;
using app.enemy.action;
using app.gamemodel.action;
using app.character.action;
using app.manager;
using Chase = app.enemy.action.Chase;

namespace app
{
	public class EnemyChaser : Enemy {

		static int[] stateHashes;

		public enum ECState
		{
			Wait,
			Damage,
			Run,
			AttackWait,
			Attack,
			AttackEnd,
		}

		protected override void Awake() {
			base.Awake();
			createStateHash<ECState>(ref stateHashes, -1);

			createState(ECState.Wait)
				.add(new PlayAnimation3(MultiAnimationHashes.Wait) { noAutoFinish = true })
				.addThinkEvent(updateWait);
			
			createState(ECState.Damage)
				.add(new ApplyKnockBack())
				.add(new PlayAnimation3(MultiAnimationHashes.Damage))
				.add(new Timer(120))
				.addThinkFinishedEvent(gotoWait);

			setupRun(param.ChaseRange);

			createState(ECState.AttackWait)
				.add(new PlayAnimation3(MultiAnimationHashes.AttackWait))
				.add(new Timer(60))
				.addSetupEvent(attackSetup)
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.addThinkFinishedEvent(() => {
					setState(ECState.Attack);
				});
			
			createState(ECState.Attack)
				.add(new PlayAnimation3(MultiAnimationHashes.Attack))
				.add(new MoveStraight(2.block(), 10))
				.add(new RequestCollision(1) { always = true })
				.add(new AddTempStatus(CharacterTempStatus.Attack))
				.addSetupEvent(setTargetDirection)
				.addThinkFinishedEvent(() => {
					setState(ECState.AttackEnd);
				});

			createState(ECState.AttackEnd)
				.add(new PlayAnimation3(MultiAnimationHashes.AttackEnd))
				.add(new Timer(4))
				.addThinkFinishedEvent(finishAttack);
		}

		void setupRun(float chaseRange)
		{
			createState(ECState.Run)
				.add(new Chase(MultiAnimationHashes.Run, chaseRange.block()))
				.addSetupEvent(()=> {
					targetPos = getTargetPosition();
				})
				.addThinkEvent(updateRun)
				.addThinkFinishedEvent(onRunFinished);
		}

		protected override void Start()
		{
			base.Start();

			if (isPet) {
				// Recreates Run with the pet range after Awake has already built it with
				// param.ChaseRange.
				setupRun(PetChaseRange);
			}
		}

		void onRunFinished()
		{
			onTraceFinished();
			// gotoWait first gives a pet 180–360; the assignment below runs after it and wins, so
			// a pet ending a run gets 120–180 instead.
			gotoWait();
			if (isPet)
			{
				attackTimer = AppRandom.range(AppRandom.freeRandom, 120, 180);
			}
		}

		void finishAttack()
		{
			attackTimer = param.AttackTiming;
			gotoWait();
		}

		void updateWait()
		{
			if (false == isFind)
			{
				return;
			}
			if (isPet) {
				attackTimer -= deltaTime;
				var bAttack = true;
				// Outside Farm mode a pet may start a run whenever checkPetRun allows, whatever
				// the timer holds.
				if (GameManager.Instance.Mode == GameManager.GameMode.Farm) {
					bAttack = attackTimer <= 0;
				}

				if (bAttack && checkPetRun())
				{
					patrolPosition = getSafePosition();
					setState(State.Run);
				}
			}
			else
			{
				if (getPlayerDistance() >= (param.ChaseRange + 0.5f).block())
				{
					setState(ECState.Run);
				}
				else
				{
					if (attackTimer <= 0)
					{
						setState(ECState.AttackWait);
					}
				}
			}
	    }

		protected override void Update() {
			base.Update();

			if (attackTimer > 0) {
				attackTimer -= deltaTime;
			}
		}

		void updateRun()
		{
			if (false == isFind)
			{
				gotoWait();
			}
			targetPos = getTargetPosition();
		}

		void gotoWait()
		{
			setState(ECState.Wait);
			if (isPet)
			{
				attackTimer = AppRandom.range(AppRandom.freeRandom, 180, 360);
			}
		}

		void attackSetup()
		{
			Vector3 v = getTargetPosition() - position;
			// Places targetPos 64 units along the normalized line to the target. For example, a
			// target 100 units directly along +x gives position + (64, 0) and a moveDirection of 0
			// radians.
			targetPos = position + v.normalized * 32 * 2;
			moveDirection = Mathf.Atan2(v.y, v.x);
		}

		protected override void start() {
			base.start();
			setState(ECState.Wait);
		}
	}
}
