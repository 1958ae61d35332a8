/*
 * Runs a stationary tree enemy that starts in DmyWait and does nothing until the player is found.
 * It then roots the player at once if they are within 3 blocks, or otherwise moves to Wait. Wait
 * counts attackTimer up to 120 and picks either AttackRoot or AttackStart → Attack, and both
 * attacks return to Wait. onCreateBullet places bullet 0 on the player and aims bullet 1 at a
 * point at most 4 blocks away.
 */
using UnityEngine;
using app.gamemodel;
using app.manager;
using app.gamemodel.action;
using app.enemy.action;
using app.character.action;

namespace app
{
    public class EnemyWood : Enemy
    {
        private AttackerParameterResource parameter { get; set; }

        public enum ECState{
            DmyWait,
            Wakeup,
            Wait,
            AttackStart,
            Attack,
            Damage,
            AttackRoot,
        }

        /// <summary>
        /// Animator hashes for the two states that have no entry in AnimationHashes.
        /// </summary>
        private readonly static int DmyWait = Animator.StringToHash("DmyWait");
        private readonly static int Wakeup = Animator.StringToHash("Wakeup");

        /// <summary>
        /// Static, so all EnemyWood instances share one cache, passed by ref to createStateHash.
        /// </summary>
        private static int[] stateHashes;

        private UnityEngine.GameObject created { get; set; }

        protected override void Awake()
        {
            base.Awake();
            this.createStateHash<State>(ref stateHashes, -1);

            createState(ECState.Wait)
            .addSetupEvent(()=>{
                // Reset on every entry to Wait, so each return from an attack or wakeup restarts
                // the 120 count.
                this.attackTimer = 0.0f;
            })
            .add(new PlayAnimation(AnimationHashes.Wait){noAutoFinish=true})
            .addThinkEvent(updateWait);

            createState(ECState.DmyWait)
            .add(new PlayAnimation(DmyWait){noAutoFinish=true})
            .addThinkEvent(updateDmyWait);

            createState(ECState.Wakeup)
            .add(new PlayAnimation(Wakeup))
            .addThinkFinishedEvent(()=>{
                this.setState(ECState.Wait);
            });

            createState(ECState.Damage)
            .add(new PlayAnimation(AnimationHashes.Damage))
            .add(new Timer(60.0f))
            .addThinkFinishedEvent(()=>{
                this.setState(ECState.Wait);
            });

            createState(ECState.AttackStart)
            .add(new PlayAnimation(AnimationHashes.AttackAStart))
            .add(new Timer(60.0f))
            .add(new AddTempStatus(CharacterTempStatus.AttackStart))
            .addThinkFinishedEvent(()=>{
                this.setState(ECState.Attack);
            });

            // Attack creates bullet id 1 and AttackRoot creates bullet id 0, which select the two
            // branches in onCreateBullet.
            createState(ECState.Attack)
            .add(new CreateBullet(1, false))
            .add(new PlayAnimation(AnimationHashes.AttackA))
            .add(new AddTempStatus(CharacterTempStatus.Attack))
            .addThinkFinishedEvent(()=>{
                this.setState(ECState.Wait);
            })
            ;

            createState(ECState.AttackRoot)
            .add(new CreateBullet(0, false))
            .add(new PlayAnimation(AnimationHashes.AttackB))
            .add(new Timer(120.0f))
            .add(new AddTempStatus(CharacterTempStatus.Attack))
            .addThinkFinishedEvent(()=>{
                this.setState(ECState.Wait);
            })
            ;
        }

        public override void onCreateBullet(int id, app.bullet.Bullet bul)
        {
            base.onCreateBullet(id, bul);
            if(id == 0){
                bul.position = GameManager.player.position;
            }
            else{
                // Limits the target to 4 blocks along the direction to the player. A player 6
                // blocks away gives a target 4 blocks out, and one 2 blocks away gives the
                // player's own position.
                var v = playerPosition - this.position;
                if(v.magnitudeXYSQ() > 4.0f.block().sq()){
                    bul.targetPos = this.position + (v.normalized*4.0f.block());
                }else{
                    bul.targetPos = playerPosition;
                }
            }
        }

        private void updateWait()
        {
            this.attackTimer += this.deltaTime;
            if(this.attackTimer >= 120.0f){
                // AttackRoot needs the player within 3 blocks, created to be null and the player
                // not already detained. Failing any of these falls back to the normal attack.
                if((this.position.lengthXYSq(this.playerPosition) <= (3.0f.block().sq())) 
                    && (created == null)
                    && (GameManager.player.isTempStatusOld(CharacterTempStatus.Detention) == false)
                ){
                    this.setState(ECState.AttackRoot);
                }
                else{
                    this.setState(ECState.AttackStart);
                }
            }
        }
        private void updateDmyWait()
        {
            // Stays dormant until isFind. The first sighting then branches at once on the same
            // 3-block range.
            if(!isFind){
                return;
            }
            if(this.position.lengthXYSq(this.playerPosition) <= (3.0f.block().sq())){
                this.setState(ECState.AttackRoot);
            }
            else{
                this.setState(ECState.Wait);
            }
        }
        protected override void start()
        {
            base.start();
            this.setState(ECState.DmyWait);
            this.pressWork.isMaxWeight = true;
        }
    }
}
