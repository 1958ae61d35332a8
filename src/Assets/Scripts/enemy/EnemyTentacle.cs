/*
 * Drives a segmented tentacle enemy through a state machine built in Awake. It begins in Idle,
 * which is immune to damage and bad status. No state here switches into Appear or AttackAim; those
 * states start the appear chain and the attack chain. Appear eases the head to BasePos and spreads
 * the segments toward the last one, then hands over to Wait. In Wait the head and every segment
 * sway on a sine wave and hang below BasePos. The attack chain runs AttackAim → AttackStart →
 * Attack → AttackEnd → Wait, with each state's finish event choosing the next, and every segment
 * moves through setPartsPosition.
 */
using UnityEngine;
using app.gamemodel;
using app.manager;
using app.character.action;
using app.gamemodel.action;
using app.tentacle.action;

namespace app
{
    public class EnemyTentacle : Enemy
    {
        public enum ETState{
            Wait,
            Damage,
            Idle,
            Appear,
            AttackAim,
            AttackStart,
            AttackEnd,
            Attack,
            Die,
        }

        [SerializeField]
        public UnityEngine.Vector3 BasePos = UnityEngine.Vector3.zero;
        [SerializeField]
        public UnityEngine.Transform[] ChildParts;
        [SerializeField]
        private float Height;
        [SerializeField]
        private float Offset;
        [SerializeField]
        private float CycleOffset;
        [SerializeField]
        private float Amp = 2.0f;
        [SerializeField]
        private float Cycle = 0.1f;
        [SerializeField]
        public UnityEngine.SpriteRenderer Lighting;
        /// <summary>
        /// Holds one SmoothDamp velocity per ChildParts entry and is sized in Awake.
        /// setPartsPosition passes it by ref, so each segment's motion carries over from one call
        /// to the next.
        /// </summary>
        private Vector3[] velocities;
        private float waitTimer { get; set; }
        /// <summary>
        /// Vertical gap between segments in Wait, equal to Height divided by the segment count. For
        /// example, Height 8 with 4 parts gives 2, so part i hangs 2*i below BasePos.
        /// </summary>
        private float div { get; set; }

        protected override void Awake()
        {
            base.Awake();
            isNoTerrainHit = true;
            // ChildParts is a serialized field, so it must be filled in before Awake runs; this
            // array and div are both sized from it.
            this.velocities = new UnityEngine.Vector3[this.ChildParts.Length];

            createStateList<ETState>(-1);

            createState(ETState.Idle)
            .add(new AddTempStatus(CharacterTempStatus.NoDamage|CharacterTempStatus.NoBadStatus, false))
            .add(new Endless());

            createState(ETState.Appear)
            .addThinkEvent(this.updateAppear)
            .addSetupEvent(()=>{
                // Captures BasePos as the target on entry, before the position lerp in this state
                // runs with sine in-out easing.
                this.targetPos = this.BasePos;
            })
            .add(new AddTempStatus(CharacterTempStatus.NoDamage|CharacterTempStatus.NoBadStatus, false))
            .add(new LerpPosition(120.0f){useEasing=true, easing=EasingLerps.EasingInOutType.Sine})
            .addThinkFinishedEvent(this.appearFinish);

            createState(ETState.Wait)
            .add(new PlayAnimation(AnimationHashes.Wait){noFlip=true})
            .add(new AddTempStatus(CharacterTempStatus.NoBadStatus, false))
            .add(new Endless())
            .addThinkEvent(this.updateWait);

            // AttackEnd keeps calling updateWait, so the sway and segment following continue while
            // the end animation plays.
            createState(ETState.AttackEnd)
            .addThinkEvent(this.updateWait)
            .add(new PlayAnimation(AnimationHashes.AttackEnd){noFlip=true})
            .addThinkFinishedEvent(()=>{
                this.setState(ETState.Wait);
            });

            createState(ETState.Attack)
            .add(new Attack())
            .add(new RequestCommonSE((int)app.manager.SEManager.SEType.Effect, (int)app.manager.SEManager.Effect2.Shoot))
            .addThinkFinishedEvent(()=>{
                this.setState(ETState.AttackEnd);
            });

            createState(ETState.AttackStart)
            .add(new Timer(24.0f))
            .addThinkFinishedEvent(()=>{
                this.setState(ETState.Attack);
            });

            createState(ETState.AttackAim)
            .addThinkEvent(this.updateAim)
            .add(new PlayAnimation(AnimationHashes.Attack){noFlip=true})
            .add(new Timer(60.0f))
            .add(new AddTempStatus(CharacterTempStatus.NoBadStatus, false))
            .addThinkFinishedEvent(()=>{
                this.setState(ETState.AttackStart);
            })
            ;

            createState(ETState.Die)
            .add(new AddTempStatus(CharacterTempStatus.NoDamage, false))
            .add(new Endless())
            ;

            this.div = this.Height/this.ChildParts.Length;
            return;
        }
        private void appearFinish()
        {
            // Raises the head to sorting order 10 and gives each segment 9-i, skipping the last
            // two. With 5 parts, parts 0..2 get 9, 8 and 7, and parts 3 and 4 keep their order.
            this.cachedSprite.sortingOrder = 10;
            for(int i=0;i<(this.ChildParts.Length-2);++i)
            {
                this.ChildParts[i].GetComponent<SpriteRenderer>().sortingOrder = 9-i;
            }
            this.setState(ETState.Wait);
        }
        private void updateAim()
        {
            // Turns the current z angle toward the player's direction using angleTowards with a
            // step of 0.1. It then writes the result to both moveDirection and the transform
            // rotation, so the heading and the visible rotation agree.
            var tp = playerPosition - this.position;
            float rad = tp.radZ();
            float my = this.cachedTransform.eulerAngles.z.rad();
            my = my.angleTowards(rad, 0.1f);
            this.moveDirection = my;
            this.cachedTransform.rotation = UnityEngine.Quaternion.Euler(0.0f, 0.0f, my.deg());
            return;
        }

        public void setPartsPosition(UnityEngine.Vector3 pos, int index, float timing=10.0f)
        {
            var part = this.ChildParts[index];
            // timing is the SmoothDamp smooth time. Wait uses the default 10 and Appear passes 3,
            // so segments close the gap faster while appearing.
            part.position = UnityEngine.Vector3.SmoothDamp(part.position, pos, ref this.velocities[index], timing, float.MaxValue, deltaTime);
        }
        protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID)
        {
            // Damage is halved before setDamageEffect receives it, and NoEffect is added only
            // after that call.
            data.damage *= 0.5f;
            this.setDamageEffect(data);
            data.addFlag(CollisionContoller.DamageData.DamageFlag.NoEffect);
        }
        protected override void start()
        {
            base.start();
            this.setState(ETState.Idle);
        }
        private void updateAppear()
        {
            // v is one step from the head toward the last segment, split into Length+1 parts.
            // Segments 0..Length-2 go to steps 1..Length-1, and the last segment is not moved
            // here. For example, with the head at 0, the last segment at 10 and 4 parts, v is 2
            // and the targets are 2, 4 and 6.
            Vector3 v = this.ChildParts[this.ChildParts.Length-1].position - this.position;
            v /= (float)(this.ChildParts.Length+1);
            for(int i=0; i < this.ChildParts.Length-1; ++i){
                this.setPartsPosition(this.position + (v*(i+1)), i, 3.0f);
            }
        }

        private void updateWait()
        {
            Vector3 p = this.BasePos;
            // The head's x is BasePos.x plus sin(waitTimer*Cycle + CycleOffset) times Amp in
            // blocks. Segment i uses the phase Offset*i instead, which lags the wave down the
            // body, drops div*i in y and adds i to z.
            p.x += ((this.waitTimer*Cycle) + CycleOffset).sin() * Amp.block();
            this.position = p;
            for(int i=0; i < this.ChildParts.Length; ++i){
                p.x = BasePos.x + ((this.waitTimer*Cycle) + (this.Offset*i)).sin() * Amp.block();
                p.y = BasePos.y - (div*i);
                p.z = BasePos.z + i;
                this.setPartsPosition(p, i);
            }
            // waitTimer advances only here, so the sway phase holds still in states that don't
            // call updateWait.
            this.waitTimer += this.deltaTime;
        }
    }
}
