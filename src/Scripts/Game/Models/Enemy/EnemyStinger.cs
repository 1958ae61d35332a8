/*
 * Defines a chasing enemy that moves between patrol points, chases and rushes. start finds the
 * stage room that holds the enemy's position, and setupPatrol sends it to random points inside
 * that room's safe area, repeating each time a patrol finishes. When the enemy detects the player,
 * Patrol switches to Run. Run and Wait share attackTimer, which only the end of an attack resets.
 * Once attackTimer passes AttackTiming, the enemy either keeps running or winds up into a rush,
 * depending on how far away the player is.
 */
using DG.Tweening;
using app.enemy.action;
using app.gamemodel.action;
using UnityEngine;

namespace app
{
    public class EnemyStinger : Enemy
	{
		private int roomIndex { get; set; }

		private StageGenerator.Room room { get; set; }

		protected override void Awake()
        {
            base.Awake();

            // These set the terrain collision offset and size for this enemy's body.
            terrainOffsetY = 8f;
            terrainColliderSize = 8;

            this.createStateList<Enemy.State>();

            createState(State.Wait)
            .add(new PlayAnimation3(MultiAnimationHashes.Run) { noAutoFinish = true })
            .addThinkEvent(updateWait);

            createState(State.Damage)
            .add(new PlayAnimation3(MultiAnimationHashes.Damage))
            .add(new Timer(120))
            .add(new app.character.action.ApplyKnockBack())
            .addThinkFinishedEvent(() => { setState(Enemy.State.Wait); });

            // After a rush of block(3) with weight 500 and collision always on, attackTimer is
            // zeroed; this is the only place the timer restarts.
            createState(State.Attack)
            .add(new PlayAnimation3(MultiAnimationHashes.Attack))
            .add(new SetWeight(500))
            .add(new RequestCollision(1) { always = true })
            .add(new MoveRush(Extentions.block(3f), 6))
            .add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.Attack))
            .addThinkFinishedEvent(() =>
            {
                setState(Enemy.State.Wait);
                attackTimer = 0;
            });

            // targetPos is taken from the player in a setup event rather than a think event, so
            // the aim is fixed at wind-up time and does not follow the player during the 10 timer.
            createState(State.AttackWait)
            .add(new PlayAnimation3(MultiAnimationHashes.AttackStart))
            .addSetupEvent(() => { targetPos = playerPosition; })
            .add(new Timer(10))
            .addSetupEvent(setAttackDirection)
            .add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.AttackStart))
            .addThinkFinishedEvent(() => { setState(Enemy.State.Attack); });

            createState(State.Run)
            .add(new app.enemy.action.Chase(MultiAnimationHashes.Run, Extentions.block(param.ChaseRange)))
            .addSetupEvent(() => { targetPos = playerPosition; })
            .addThinkEvent(updateRun)
            .addThinkFinishedEvent(() => { setState(Enemy.State.Wait); });

            createState(State.Patrol)
            .add(new app.enemy.action.Chase(MultiAnimationHashes.Run, 32f))
            .addThinkEvent(updatePatrol)
            .addThinkFinishedEvent(setupPatrol);
		}

		protected override void start()
		{
			base.start();
			room = gameManager.stagegenerator.getRoom(position);
			setupPatrol();
		}

		/// <summary>
		/// If no room was found, targetPos keeps its old value and the patrol still restarts; the
		/// true argument is passed on every restart.
		/// </summary>
		private void setupPatrol()
		{
			if (room != null)
			{
				targetPos = room.safeArea.random(AppRandom.freeRandom);
			}
			setState(State.Patrol, true);
		}

		private void updateRun()
		{
			if (isFind == false)
			{
				setupPatrol();
			}
			else
			{
				targetPos = playerPosition;
				// The timer keeps counting while running, so reaching Wait with enough time
				// already built up can lead straight to an attack.
				attackTimer += deltaTime;
			}
		}

		private void updatePatrol()
		{
			if (isFind == true)
			{
				setState(State.Run);
			}
		}

		private void updateWait()
		{
			if (isFind == false)
			{
				setupPatrol();
			}
			else
			{
				attackTimer += deltaTime;
				if (attackTimer > param.AttackTiming)
				{
					// For example, with ChaseRange 2 the enemy runs while it is at least
					// block(2.5) away, and otherwise winds up; the extra 0.5 keeps Run from ending
					// just short of the attack range.
					if (getPlayerDistance() >= Extentions.block(param.ChaseRange + 0.5f))
					{
						setState(State.Run);
					}
					else
					{
						setState(State.AttackWait);
					}
				}
			}
		}
	}
}
