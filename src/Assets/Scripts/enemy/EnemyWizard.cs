/*
 * Runs a ranged enemy that waits near the player, chases when the player is too far or a wall lies
 * between them, and then either fires three bullets or heals nearby non-pet enemies. attackTimer
 * rises and healingTimer falls in both Wait and Run. attackTimer resets in AttackEnd, and
 * healingTimer is set to 360 whenever healing is chosen. Update refreshes isWall on a cadence
 * through updateWall. Run's Chase reads isWall through noWall as its custom condition. The attack
 * chain runs AttackStart → Attack → AttackEnd → Wait, and the healing chain runs HealingStart →
 * Healing → AttackEnd → Wait.
 */
using System;
using UnityEngine;
using app.gamemodel;
using app.manager;
using app.gamemodel.action;
using app.enemy.action;
using app.character.action;
using Chase = app.enemy.action.Chase;

namespace app
{
    public class EnemyWizard : Enemy
    {
        /// <summary>
        /// A squared radius of 96, compared against lengthXYSq so that distance checks skip the
        /// square root.
        /// </summary>
        private const float HealRangeSQ = 96.0f*96.0f;
        protected enum EWState
        {
            Wait,
            Damage,
            Run,

            AttackStart,
            Attack,
            /// <summary>
            /// AttackA aliases Attack. AttackEnd takes the next value after the alias, one past
            /// Attack.
            /// </summary>
            AttackA = Attack,
            AttackEnd,
            HealingStart,
            Healing,
        }

        private float healingTimer { get; set; }

        protected override void Awake()
        {
            base.Awake();
            createStateList<State>(-1);

            createState(EWState.Wait)
            .add(new PlayAnimation3(MultiAnimationHashes.Wait){ noAutoFinish=true })
            .addThinkEvent(updateWait);

            createState(EWState.Damage)
            .add(new PlayAnimation3(MultiAnimationHashes.Damage))
            .add(new Timer(60.0f))
            .add(new ApplyKnockBack())
            .addThinkFinishedEvent(this.resetState);

            createState(EWState.AttackEnd)
            .add(new PlayAnimation3(MultiAnimationHashes.AttackEnd))
            .addThinkFinishedEvent(()=>{
                this.setState(EWState.Wait);
                // attackTimer resets only once AttackEnd finishes. The cooldown therefore counts
                // from the end of either the attack chain or the heal chain.
                this.attackTimer = 0.0f;
            });

            // Fires createBullet three times, waiting 15 after each shot, and the Attack state
            // runs this sequence after aiming in its setup.
            var seq = new Sequence()
            .add(createBullet)
            .wait(15.0f)
            .add(createBullet)
            .wait(15.0f)
            .add(createBullet)
            .wait(15.0f)
            ;
            createState(EWState.Attack)
            .addSetupEvent(this.setupTargetDirection)
            .add(new PlayAnimation3(MultiAnimationHashes.Attack))
            .add(seq)
            .addThinkFinishedEvent(()=>{
                this.setState(EWState.AttackEnd);
            });

            // Healing applies its heal and then leaves through the same AttackEnd state as a
            // bullet attack, which also resets attackTimer.
            createState(EWState.Healing)
            .add(new PlayAnimation3(MultiAnimationHashes.Attack))
            .add(healing)
            .addThinkFinishedEvent(()=>{
                this.setState(EWState.AttackEnd);
            });

            createState(EWState.AttackStart)
            .addSetupEvent(setupTargetDirection)
            .add(new RequestCommonSE((int)SEManager.SEType.Effect, (int)SEManager.Effect2.Floating))
            .add(new PlayAnimation3(MultiAnimationHashes.AttackStart))
            .wait(60.0f)
            .add(new RequestEffect(0, false))
            .add(new SetWeight(400.0f))
            .add(new AddTempStatus(CharacterTempStatus.AttackStart|CharacterTempStatus.NoKnockBack))
            .addThinkFinishedEvent(()=>{
                this.setState(EWState.Attack);
            });

             createState(EWState.HealingStart)
            .addSetupEvent(setupTargetDirection)
            .add(new RequestCommonSE((int)SEManager.SEType.Effect, (int)SEManager.Effect2.Floating))
            .add(new PlayAnimation3(MultiAnimationHashes.AttackStart))
            .wait(60.0f)
            .add(new RequestEffect(1, false))
            .add(new SetWeight(400.0f))
            .add(new AddTempStatus(CharacterTempStatus.AttackStart|CharacterTempStatus.NoKnockBack))
            .addThinkFinishedEvent(()=>{
                this.setState(EWState.Healing);
            });

            // Run chases within ChaseRange blocks. The target is the player's position on entry,
            // and updateRun refreshes it every think.
            createState(EWState.Run)
            .add(new Chase(MultiAnimationHashes.Run, param.ChaseRange.block()){customCondition=noWall})
            .addSetupEvent(()=>{
                this.targetPos = this.playerPosition;
            })
            .addThinkEvent(updateRun)
            .addThinkFinishedEvent(()=>{
                this.setState(EWState.Wait);
            })
            ;
        }
        protected override void Update()
        {
            base.Update();
            this.updateWall();
        }
        private void healing()
        {
            // Calls requestHealing(0.25f) on each non-pet enemy within HealRangeSQ, whether or not
            // it is at full HP.
            foreach(var enemy in EnemyManager.Instance.enemyWorks){
                if(enemy.isPet == false && enemy.position.lengthXYSq(this.position) <= HealRangeSQ){
                    enemy.requestHealing(0.25f);
                }
            }
        }
        private bool checkHealing()
        {
            foreach(var enemy in EnemyManager.Instance.enemyWorks){
                // Returns true at the first non-pet enemy in range that is below max HP. That is
                // the gate for choosing HealingStart.
                if(enemy.isMaxHp == false && enemy.isPet == false && enemy.position.lengthXYSq(this.position) <= HealRangeSQ){
                    return true;
                }
            }
            return false;
        }
        private void createBullet()
        {
            var d = this.moveDirection;
            // Turns the current heading toward the player with angleTowards and a step of π/2.
            // Each of the three shots re-aims from moveDirection.
            d = d.angleTowards(getPlayerDirection(), (float)Math.PI*0.5f);
            requestBullet(0, this.cog, d);
            SEManager.Instance.RequestSE(SEManager.SEType.Effect, (int)SEManager.Effect2.Shoot0);
        }
        private void updateRun()
        {
            if(this.isFind == false){
                this.setState(EWState.Wait);
                return;
            }
            this.targetPos = this.playerPosition;
            this.attackTimer += deltaTime;
            // Both timers keep running during the chase, so an attack can start as soon as Wait
            // resumes.
            this.healingTimer -= deltaTime;
        }

        private bool isWall { get; set; }
        private float wallCheckTimer { get; set; }
        private bool noWall(){return isWall == false;}
        private void updateWall()
        {
            // Rechecks every 10 units of deltaTime; adding instead of assigning keeps the cadence.
            // r is the player distance divided by 16 in integer steps, so a distance of 50 gives r
            // 3. A distance under 16 gives r 0, which sets isWall to false without asking the
            // stage generator.
            this.wallCheckTimer -= this.deltaTime;
            if(this.wallCheckTimer <= 0.0f){
                this.wallCheckTimer += 10.0f;
                int r = (int)(GameManager.player.cog - this.cog).lengthXY()/16;
                if(GameManager.Instance.stagegenerator != null && r > 0) this.isWall = GameManager.Instance.stagegenerator.checkWall(GameManager.player.cog, this.cog, r);
                else this.isWall = false;
            }
        }

        private void updateWait()
        {
            if(this.isFind == false){
                return;
            }
            this.attackTimer += this.deltaTime;
            this.healingTimer -= deltaTime;

            // Range and walls take priority over attacking. With ChaseRange 3, Run starts once the
            // player is 3.5 blocks or more away.
            if(this.getPlayerDistance() >= (param.ChaseRange+0.5f).block() || this.isWall){
                this.setState(EWState.Run);
            }
            else if(this.attackTimer >= param.AttackTiming){
                // Healing needs three things: an expired cooldown, a 50% roll, and an injured ally
                // in range. Short-circuiting means the roll is drawn only after the cooldown has
                // expired, and a failed condition falls back to a normal attack.
                if(this.healingTimer <= 0.0f && AppRandom.check(AppRandom.freeRandom, 0.5f) && checkHealing()){
                    this.setState(EWState.HealingStart);
                    this.healingTimer = 6.0f*60.0f;
                }
                else{
                    this.setState(EWState.AttackStart);
                }
            }
        }
    }
}
