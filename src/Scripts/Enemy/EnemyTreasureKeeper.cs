/*
 * Runs an enemy that waits until found and then flees using setEscape with the Escape state.
 * Escape falls back to Wait once the player is lost or the chase finishes. From the first
 * sighting, hideTimer runs in every state. After 600 it switches to Attack, which turns off
 * damage, hides the sprite, plays an effect and adds Die and then DieEnd 30 later. onItemDrop
 * spawns a unique treasure box in place of the base drop.
 */
using UnityEngine;
using app.gamemodel;
using app.manager;
using app.gamemodel.action;
using app.enemy.action;
using app.character.action;
using Chase = app.enemy.action.Chase;

namespace app
{
    public class EnemyTreasureKeeper : Enemy
    {
        private float hideTimer { get; set; }

        /// <summary>
        /// Latches true at the first sighting, so hideTimer keeps counting even after isFind goes
        /// false.
        /// </summary>
        private bool isFound { get; set; }

        protected override void Awake()
        {
            base.Awake();
            createStateList<State>(-1);

            createState(State.Wait)
            .add(new PlayAnimation3(MultiAnimationHashes.Wait){ noAutoFinish=true })
            .addThinkEvent(updateWait);

            // Damage keeps the Wait animation, pauses for 60 and applies knockback before
            // returning to Wait.
            createState(State.Damage)
            .add(new PlayAnimation3(MultiAnimationHashes.Wait){ noAutoFinish=true })
            .wait(60.0f)
            .add(new ApplyKnockBack())
            .addThinkFinishedEvent(()=>{
                this.setState(State.Wait);
            });

            var sleep = new Sequence()
            .add(new AddStatus(CharacterStatus.Die))
            .add(new Timer(30.0f))
            .add(new AddStatus(CharacterStatus.DieEnd))
            ;

            createState(State.Escape)
            .add(new Chase(MultiAnimationHashes.Run, 32.0f))
            .add(new RequestEffect(0, true))
            .addThinkEvent(updateEscape)
            .addThinkFinishedEvent(()=>{
                this.setState(State.Wait);
            });

            createState(State.Attack)
            .add(new AddTempStatus(CharacterTempStatus.NoDamage))
            .add(new RequestEffect(1, false))
            .add(new HideSprite(true))
            .add(sleep);
        }

        protected override void start()
        {
            base.start();
            this.setState(State.Wait);
        }

        protected override void Update()
        {
            base.Update();
            if(isFound == false && isFind){
                this.isFound = true;
            }
            if(isFound){
                this.hideTimer += this.deltaTime;
                if(this.hideTimer >= 10.0f*60.0f){
                    this.setState(State.Attack);
                }
            }
        }

        protected override void onItemDrop()
        {
            GameManager.Instance.generateTreasureBoxUnique(this.position, this.randomSeed, true);
        }

        private void updateWait()
        {
            if(this.isFind){
                this.setEscape((int)State.Escape);
            }
        }
        private void updateEscape()
        {
            if(this.isFind == false){
                this.setState(State.Wait);
            }
        }
    }
}
