/*
 * Runs a worm enemy whose head leads four body segments spawned in start, and the last segment,
 * the tail, is its weak point. The head's path goes into a 60-slot ring buffer, oldPositions,
 * about every 4 units moved. Each segment SmoothDamps toward an older entry, 7 slots further back
 * per segment. Patrol wanders toward random points in its room, and Wait and Damage return to
 * setupPatrol after their timers. setupPatrol starts Run if the player is found. Run chases the
 * player with a speed override, camera shake and looping sound until the chase ends or an attack
 * lands. Tail hits deal full damage; hits on any other part are cut to 0.3× and limited to one per
 * frame.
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
    public class EnemyWorm : Enemy
    {
#pragma warning disable    
        [SerializeField]
        private SpriteRenderer Prefab;
        [SerializeField]
        private Sprite[] SubSprites;
        [SerializeField]
        private Sprite[] TailSprites;
        [SerializeField]
        private Sprite[] Sprites;
        [SerializeField]
        private Sprite[] PSprites;

        /// <summary>
        /// There are four segments, and index 3 is the tail.
        /// </summary>
        private Transform[] childTransform { get; set;} = new Transform[4];
        private SpriteRenderer[] childSprites { get; set;} = new SpriteRenderer[4];
        private CollisionSystem.PressWork[] works = new CollisionSystem.PressWork[4];
        /// <summary>
        /// A ring buffer of head samples. index marks the newest entry, and getIndex wraps reads
        /// and writes.
        /// </summary>
        private UnityEngine.Vector3[] oldPositions = new UnityEngine.Vector3[ListLength];
        private const int ListLength = 60;
        private UnityEngine.Vector3[] positions = new UnityEngine.Vector3[4];
        private UnityEngine.Vector3[] velocity { get; set; } = new UnityEngine.Vector3[4];
        /// <summary>
        /// Distance the head must move from basePos before the next sample is recorded.
        /// </summary>
        private float dist { get; set; } = 4.0f;
        private int index { get; set; }
        private	bool spriteflag { get; set; }

        protected override void Awake()
        {
            base.Awake();
            createStateList<State>(-1);

            createState(State.Wait)
            .add(new Timer(120.0f))
            .addThinkFinishedEvent(this.setupPatrol)
            ;
            createState(State.Damage)
            .add(new Timer(60.0f))
            .addThinkFinishedEvent(this.setupPatrol)
            ;

            // Run sets moveSpeedOW to 2 on entry, and its finalizer sets it back to -1 on exit.
            var st = createState(State.Run)
            .addSetupEvent(()=>{this.moveSpeedOW = 2.0f;})
            .add(new RequestCollision(1){always = true});
            
            var seq = st.add(new Chase(MultiAnimationHashes.Run, 10000.0f){ always=true, noAnimation=true })
            .add(new Timer(90.0f))
            .add(new AddTempStatus(CharacterTempStatus.Attack))
            ;
            var seq2 = seq
            .add(new RequestCameraShake(2.5f, 0.2f){ repeatTimer=20.0f, always = true})
            .add(new RequestEffect(0, true))
            ;
            seq2
            .add(new RequestCommonSEOld(SEManager.SEType.Appear00){ loopTimer=14.0f, always=true })
            .addThinkFinishedEvent(()=>{
                this.setState(State.Wait);
            })
            .addThinkEvent(updateRun)
            .addFinalizer(()=>{
                this.moveSpeedOW = -1.0f;
            })
            ;

            createState(State.Patrol)
            .add(new Chase(MultiAnimationHashes.Run, 32.0f){ noAnimation=true})
            .addThinkFinishedEvent(this.setupPatrol)
            ;
        }
        private void updateRun()
        {
            this.targetPos = this.playerPosition;

            // Landing an attack ends Run early and drops back to Wait.
            if(this.isTempStatusOld(CharacterTempStatus.AttackHit)){
                this.setState(State.Wait);
            }
        }
        private void setupPatrol()
        {
            if(this.isFind){
                this.setState(State.Run);
            }else{
                if(this.room != null){
                    // targetPos changes only when a room was found. Without one, Patrol chases
                    // whatever target was last set.
                    this.targetPos = this.room.safeArea.random(AppRandom.freeRandom);
                }
                this.setState(State.Patrol, true);
            }
        }
        private int getIndex(int i)
        {
            // Wraps by only one period, so input must lie in -60..119. For example, 60 gives 0 and
            // -3 gives 57. updateChase reads at most 24 slots back, which stays within that range.
            if(i >= ListLength){
                i -= ListLength;
                return i;
            }
            else if(i < 0){
                i += ListLength;
                return i;
            }
            else{
                return i;
            }
        }
        private StageGenerator.Room room { get; set; }
        protected override void start()
        {
            base.start();
            for(int i=0; i < 4; ++i){
                // Each segment is created under this object's parent. Its collision controller
                // names this enemy as owner and sends damage to its own collider. The tail alone
                // gets PartsID 1 and Priority 1.
                this.childSprites[i] = GameObject.Instantiate(this.Prefab, this.transform.parent);
                this.childTransform[i] = this.childSprites[i].transform;
                this.LinkedSprites.Add(this.childSprites[i]);
                var c = this.childSprites[i].gameObject.GetComponent<CollisionContoller>();
                c.Owner = this;
                c.DamageListener = this.cachedCollisionController;
                if(i == 3){
                    c.PartsID = 1;
                    c.Priority = 1;
                }
            }
            this.setState(State.Patrol);

            // The room is resolved before setupPatrol so Patrol can pick a random point in its
            // safe area.
            this.room = this.gameManager?.stagegenerator?.getRoom(position);
            this.setupPatrol();

            var v = this.position;
            for(int i=0; i < ListLength; ++i){
                this.oldPositions[i] = v;
            }
            this.pressWork.group = 10;
            for(int i=0; i < this.works.Length; ++i){
                this.works[i] = CollisionSystem.Instance.add(this.characterParameter.PressRadius, this.childTransform[i], this.characterParameter.PressOffset, this.characterParameter.DefaultWeight);
                this.works[i].group = 10;
            }

            for(int i=0; i < 4; ++i){
                this.childTransform[i].position = position;
            }
            for(int i=0; i < oldPositions.Length; ++i){
                oldPositions[i] = position;
            }
            // The tail segment's GameModel becomes the weak point, matching the PartsID 1 damage
            // path.
            this.weakPoint = this.childTransform[3].GetComponent<GameModel>();
        }
        private bool isDamageHit { get; set; }
        protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID)
        {
            // A tail hit deals full damage and also blocks any further segment hits that frame.
            // Other parts take 0.3× damage once per frame, since LateUpdate clears isDamageHit.
            // With two body hits of 10 in one frame, the first deals 3 and the second is ignored.
            if(partsID == 1){
                this.isDamageHit = true;
                base.onDamageHit(data, owner, partsID);
                return;
            }

            if(this.isDamageHit == false){
                this.isDamageHit = true;
                data.damage *= 0.3f;
                base.onDamageHit(data, owner, partsID);
            }
        }
        protected override void OnDestroy()
        {
            foreach(var c in this.childTransform){
                if(c != null) GameObject.Destroy(c.gameObject);
            }
            foreach(var w in works){
                w.dispose = true;
            }
            base.OnDestroy();
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            this.updateChase();
            this.isDamageHit = false;
            return;
        }

        private UnityEngine.Vector3 basePos { get; set; }

        private void setSprite(SpriteRenderer sprite, GameModel.Direction dir, Sprite[] sp, int f)
        {
            switch(dir){
                // Each sprite array is laid out as two up frames, two down frames, then two side
                // frames. Left reuses the side frames flipped on x, and f picks frame 0 or 1.
                case Direction.Up:
                sprite.sprite = sp[f];
                sprite.flipX = false;
                break;
                case Direction.Down:
                sprite.sprite = sp[2+f];
                sprite.flipX = false;
                break;
                case Direction.Left:
                sprite.sprite = sp[4+f];
                sprite.flipX = true;
                break;
                case Direction.Right:
                sprite.sprite = sp[4+f];
                sprite.flipX = false;
                break;
            }
        }

        private float animationTimer      { get; set; }

        private void updateChase()
        {
            // Records a sample once the head has moved more than dist from basePos. dist becomes 4
            // minus the overshoot, so samples stay about 4 apart. With dist 4 and d 4.5, the next
            // dist is 3.5.
            float d = (basePos - this.position).lengthXY();
            if(d > this.dist){
                this.basePos = this.position;
                this.index = getIndex(++this.index);
                this.oldPositions[this.index] = this.position;
                this.dist = 4-(d-this.dist);
            }
            // Segment i follows the sample 3 + 7i slots behind the newest one, that is 3, 10, 17
            // and 24. At about 4 units per sample that trails the head by roughly 12, 40, 68 and
            // 96.
            int index = this.index - 3;
            for(int i=0; i < 4; ++i){
                if(this.childTransform[i] == null) continue;
                var v = this.childTransform[i].position;
                var t = this.oldPositions[getIndex(index)];
                this.positions[i] = UnityEngine.Vector3.SmoothDamp(v, t, ref this.velocity[i], 10.0f, float.MaxValue, deltaTime);
                this.childTransform[i].position = this.positions[i];
                index -= (3+4);

                // Leaves the sprite unchanged when the segment is nearly at its target. Otherwise
                // getDirection would receive an almost zero offset.
                if((t - v).lengthXY() < 0.1f*deltaTime){
                    continue;
                }

                var dir = GameModel.getDirection(t, v);
                // Neighbouring segments use opposite frames, and every segment swaps frames each
                // time spriteflag flips.
                int f = (i + (this.spriteflag?1:0)) & 1;
                var spr = (i == 3)? TailSprites: this.SubSprites;
                this.setSprite(this.childSprites[i], dir, spr, f);
            }
            // The head shows Sprites while it has the Attack status and PSprites otherwise, on the
            // frame opposite to spriteflag.
            this.setSprite(this.cachedSprite, this.getDirection(), this.isTempStatus(CharacterTempStatus.Attack)?this.Sprites:this.PSprites, this.spriteflag?0:1);
            this.animationTimer += this.deltaTime;
            if(this.animationTimer >= 10.0f){
                this.spriteflag = !this.spriteflag;
                this.animationTimer -= 10.0f;
            }
        }
#pragma warning restore
    }
}
