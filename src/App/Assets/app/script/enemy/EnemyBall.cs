/*
 * A boss enemy driven by a state machine. Awake pools straight, homing and circle bullets and
 * guide lines, then registers one state per EBState, each built from action sequences; most of
 * them end by going to Wait, directly or through AttackEnd. While in Wait, think counts thinkTimer
 * down and then runs a think table built from three chained Random groups of attack states, one
 * per level. gotoWait resets that timer to 30 at level 2 and to 60 otherwise. Bullets spawn from
 * cog2, which Update recomputes every frame, and the shadow created in start follows the body and
 * resizes during stomps. On death every pool is emptied, the sprites fade, and a repeating
 * explosion sound plays until the object is destroyed.
 */
namespace app
{
    using ball.action;
    using bullet;
    using character;
    using character.action;
    using DG.Tweening;
    using gamemodel;
    using gamemodel.action;
    using manager;
    using System;
    using System.Collections.Generic;
    using think;
    using UniRx;
    using UnityEngine;
    using Random = think.Random;
    using Sequence = gamemodel.action.Sequence;
    using LerpPosition = gamemodel.action.LerpPosition;

    /// <summary>
    /// Uses position, cog, deltaTime, level, targetPos, shadow and the state helpers from its base
    /// classes. The inspector fields must be assigned before Awake, since Awake wraps
    /// BulletStraight, BulletHoming, BulletCircle and Layline in pools and reads the bound position
    /// arrays.
    /// </summary>
    public class EnemyBall : Enemy
    {
        [SerializeField]
        public Transform SpriteTransform;
        /// <summary>
        /// Each bound array is a path in world space: the ball eases to element 0, then hops
        /// through the rest in order, so each array needs at least one point. The A to D sets pause
        /// 60 before the first hop and the Easy sets pause 120.
        /// </summary>
        [SerializeField]
        private Vector3[] BoundPositionsA;
        [SerializeField]
        private Vector3[] BoundPositionsB;
        [SerializeField]
        private Vector3[] BoundPositionsC;
        [SerializeField]
        private Vector3[] BoundPositionsD;
        [SerializeField]
        private Vector3[] BoundPositionsEasyA;
        [SerializeField]
        private Vector3[] BoundPositionsEasyB;
        [SerializeField]
        private Vector3[] BoundPositionsEasyC;
        [SerializeField]
        private Vector3[] BoundPositionsEasyD;
        [SerializeField]
        public BulletStraight BulletStraight;
        [SerializeField]
        public BulletHoming BulletHoming;
        [SerializeField]
        private BulletCircle BulletCircle;
        [SerializeField]
        private PooledObject Layline;
        [SerializeField]
        private SpriteRenderer Lighting;
        /// <summary>
        /// Spawn point for straight and homing bullets: cog moved down by 16, refreshed in every
        /// Update.
        /// </summary>
        private Vector3 cog2;
        /// <summary>
        /// Height the sprite rises to at the top of a stomp; updateStompShadow also divides by it.
        /// </summary>
        private const float StompHeight = 112f;
        [SerializeField]
        private Animator EyeAnimation;
        /// <summary>
        /// Eye animation hashes for the Damage, DamageEnd and Die states, computed once and passed
        /// to PlayAnimation.
        /// </summary>
        private readonly int Close = Animator.StringToHash("Close");
        private readonly int Open = Animator.StringToHash("Open");
        /// <summary>
        /// Bullets per ring: createBulletCore fires seven straight bullets 360/7 ≈ 51.43° apart,
        /// and createCircle places seven circle bullets 2π/7 rad apart.
        /// </summary>
        private const int DIV_BULLET = 7;
        /// <summary>
        /// Red tint that the Lighting sprite fades to during Appear; onDie fades Lighting to
        /// transparent.
        /// </summary>
        private readonly Color TargetColor = new Color(1f, 0.019f, 0f, 1f);
        /// <summary>
        /// Circle bullets from the latest createCircle call. Each createCircle call clears the list
        /// first, and resetDamage disposes the ones still active but not launched.
        /// </summary>
        private List<BulletCircle> circles = new List<BulletCircle>();

        /// <summary>
        /// Added to each layline start point, so the guide lines sit 64 above the path points.
        /// </summary>
        private Vector3 offset { get; set; } = new Vector3(0, 64, 0);
        private Vector3 stompPos { get; set; }
        /// <summary>
        /// All four pools are created in Awake and all are emptied in onDie.
        /// </summary>
        private ObjectPool straightPool { get;  set; }
        private ObjectPool homingPool { get; set; }
        private ObjectPool circlePool { get; set; }
        private ObjectPool laylinePool { get; set; }


        /// <summary>
        /// Setup event of the Damage state. It restores the sprite scale to one and disposes circle
        /// bullets that are active but not yet launched, then forgets all of them; launched ones
        /// are left alone. Damage then plays Close, waits 60 and moves to DamageEnd, which plays
        /// Open and returns to Wait.
        /// </summary>
        private void resetDamage()
        {
            SpriteTransform.localScale = Vector3.one;

            //消えてないやつを消す
            circles.ForEach(b => {
                if (b.gameObject.activeSelf == true && b.isLaunched() == false)
                {
                    b.dispose();
                }
            });

            circles.Clear();
        }

        /// <summary>
        /// Builds the whole state machine: pools and flags first, then every state, and setupThink
        /// last, once all the states that the think table names exist.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            //プール化.
            straightPool = new ObjectPool(BulletStraight, GameManager.temp);
            // Pooled objects are requested under GameManager.temp, here and in every request call
            // below.
            homingPool = new ObjectPool(BulletHoming, GameManager.temp);
            circlePool = new ObjectPool(BulletCircle, GameManager.temp);
            laylinePool = new ObjectPool(Layline, GameManager.temp);

            autoDieDisabled = true;
            isNoTerrainHit = true;

            cogOffset = 64.0f;
            // The machine starts in Appear, whose finish event leads to Wait through gotoWait.
            startStateID = (int)EBState.Appear;

            // level comes from the system's boss level and is handed to every bullet spawned.
            level = SystemManager.Instance.bossLevel;
            this.createStateList<EBState>();

            //出現.
            var appear = new Sequence()
                .add((gamemodel.action.Action)new Timer(120.0f))
                .add((gamemodel.action.Action)new PlayAnimation(AnimationHashes.Appear) { targetAnimator = EyeAnimation, noFlip = true })
                .add((Tween)Lighting.DOColor(TargetColor, 60.0f),true)
                .add((gamemodel.action.Action)new ChangeFilter(Filter.Type.Wave, 120.0f));//演出用.

            // Appear waits 120, plays the eye's appear animation, tints Lighting over 60 in
            // parallel and applies a wave filter, while NoDamage is added. Wait loops its eye
            // animation with think as its think event. AttackEnd plays its animation and then
            // returns to Wait.
            createState((int)EBState.Appear).add(appear).add(new AddTempStatus(Character.CharacterTempStatus.NoDamage)).addThinkFinishedEvent(gotoWait);

            //待機.
            createState((int)EBState.Wait).add((gamemodel.action.Action)new PlayAnimation(AnimationHashes.Wait) { targetAnimator = EyeAnimation, noFlip = true, noAutoFinish = true }).addThinkEvent(think);

            //ダメージ.
            createState((int)EBState.Damage)
                .addSetupEvent(resetDamage)
                .add((gamemodel.action.Action)new PlayAnimation(Close) { targetAnimator = EyeAnimation, noFlip = true })
                .add((gamemodel.action.Action)new Timer(60.0f))
                .addThinkFinishedEvent(() => this.setState(EBState.DamageEnd));
            //攻撃終了.
            createState((int)EBState.AttackEnd).add((gamemodel.action.Action)new PlayAnimation(AnimationHashes.AttackEnd) { targetAnimator = EyeAnimation, noFlip = true }).addThinkFinishedEvent(gotoWait);
            //ダメージ終了.目を開く.
            createState((int)EBState.DamageEnd).add((gamemodel.action.Action)new PlayAnimation(Open)).addThinkFinishedEvent(gotoWait);

            // Stomp records the player position as targetPos and eases toward it over 45 (0.75 ×
            // 60) with a BackIn curve, while the sprite rises to StompHeight in parallel. It then
            // holds 20 with NoDamage and PressOff, drops to height 0 over 10, requests a downward
            // collision, plays the stomp sound, squashes to half height, activates object 0 at 64
            // below and shakes the camera. The same instance is reused in both combo sequences.
            stompSequence = new Sequence()
                .add(setupTargetPosition)
                .add((gamemodel.action.Action)new LerpPosition(0.75f * 60) { useEasing = true, easing = EasingLerps.EasingInOutType.BackIn }, false)
                .add((gamemodel.action.Action)new ball.action.LerpPosition(0.75f * 60, StompHeight), true)
                .add((gamemodel.action.Action)new AddTempStatus(CharacterTempStatus.NoDamage | Character.CharacterTempStatus.PressOff), true)
                .add((gamemodel.action.Action)new Timer(20))
                .add((gamemodel.action.Action)new AddTempStatus(CharacterTempStatus.NoDamage | Character.CharacterTempStatus.PressOff), true)
                .add((gamemodel.action.Action)new ball.action.LerpPosition(10.0f, 0.0f), false)//落下.
                .add((gamemodel.action.Action)new AddTempStatus(CharacterTempStatus.NoDamage | Character.CharacterTempStatus.PressOff), true)
                .add((gamemodel.action.Action)new RequestCollision(CollisionJudge.Down))
                .add((gamemodel.action.Action)new RequestCommonSEOld(CommonSE.Stomp), true)
                .add((gamemodel.action.Action)new Scale(10.0f, new Vector3(1.0f, 0.5f, 1.0f)), true)
                .add((gamemodel.action.Action)new ActivateObject(0, new Vector3(0, -64, 0)), true)
                .add((gamemodel.action.Action)new RequestCameraShake(2.5f, 0.2f), true);

            // updateStompShadow is the think event of this state, so the shadow follows the sprite
            // height for the whole stomp.
            createState((int)EBState.Stomp).addThinkEvent(updateStompShadow).add((gamemodel.action.Action)stompSequence).addThinkFinishedEvent(gotoWait);

            // These bounds pause 60 before the first hop; the Easy bounds below pause 120.
            createState((int)EBState.BoundA).add((gamemodel.action.Action)createBoundAction(BoundPositionsA, 60)).addThinkFinishedEvent(gotoWait);
            createState((int)EBState.BoundB).add((gamemodel.action.Action)createBoundAction(BoundPositionsB, 60)).addThinkFinishedEvent(gotoWait);
            createState((int)EBState.BoundC).add((gamemodel.action.Action)createBoundAction(BoundPositionsC, 60)).addThinkFinishedEvent(gotoWait);
            createState((int)EBState.BoundD).add((gamemodel.action.Action)createBoundAction(BoundPositionsD, 60)).addThinkFinishedEvent(gotoWait);

            createState((int)EBState.BoundEasyA).add((gamemodel.action.Action)createBoundAction(BoundPositionsEasyA, 120)).addThinkFinishedEvent(gotoWait);
            createState((int)EBState.BoundEasyB).add((gamemodel.action.Action)createBoundAction(BoundPositionsEasyB, 120)).addThinkFinishedEvent(gotoWait);
            createState((int)EBState.BoundEasyC).add((gamemodel.action.Action)createBoundAction(BoundPositionsEasyC, 120)).addThinkFinishedEvent(gotoWait);
            createState((int)EBState.BoundEasyD).add((gamemodel.action.Action)createBoundAction(BoundPositionsEasyD, 120)).addThinkFinishedEvent(gotoWait);
            
            //ボール発射(直線).
            var createBulletStraightSequence = new Sequence()
                .add((gamemodel.action.Action)new RequestEffect(EnemyEffect.Charge))
                .add((gamemodel.action.Action)new RequestCommonSE(CommonSE.BlastCharge,7), true)
                .add((gamemodel.action.Action)new Timer(60.0f))
                .add(createBulletPatternA)
                .add((gamemodel.action.Action)new Timer(30.0f))
                .add(createBulletPatternB)
                .add((gamemodel.action.Action)new Timer(30.0f))
                .add(createBulletPatternA)
                .add((gamemodel.action.Action)new Timer(30.0f))
                .add(createBulletPatternB);

            // CreateBulletStraight plays a charge effect and sound and waits 60. It then
            // alternates patterns A and B four times, 30 apart, so each ring of seven fills the
            // gaps left by the ring before it.
            createState((int)EBState.CreateBulletStraight).add((gamemodel.action.Action)new PlayAnimation(AnimationHashes.Attack) { targetAnimator = EyeAnimation, noFlip = true }).add((gamemodel.action.Action)createBulletStraightSequence).addThinkFinishedEvent(gotoAttackEnd);

            //ボール発射(追跡).
            var createBulletHomingSequence = new Sequence()
                .add((gamemodel.action.Action)new Timer(60.0f))
                .add(createHomingPatternB);

            // Waits 60 and fires the two homing bullets of createHomingPatternB, then goes through
            // AttackEnd.
            createState((int)EBState.CreateBulletHomingB).add((gamemodel.action.Action)new PlayAnimation(AnimationHashes.Attack) { targetAnimator = EyeAnimation, noFlip = true }).add((gamemodel.action.Action)createBulletHomingSequence).addThinkFinishedEvent(gotoAttackEnd);


            // Three stomps, each followed by a straight ring in the order A, B, A. The ComboHard
            // state runs this sequence and ends through AttackEnd.
            var createComboSequenceNormal = new Sequence()
                .add((gamemodel.action.Action)stompSequence)
                .add(createBulletPatternA)
                .add((gamemodel.action.Action)stompSequence)
                .add(createBulletPatternB)
                .add((gamemodel.action.Action)stompSequence)
                .add(createBulletPatternA);


            // Two stomps 10 apart with no bullets. The ComboNormal state runs this sequence and
            // returns directly to Wait.
            var createComboSequenceHard = new Sequence()
                .add((gamemodel.action.Action)stompSequence)
                .add((gamemodel.action.Action)new Timer(10))
                .add((gamemodel.action.Action)stompSequence);


            createState((int)EBState.ComboHard)
                .add((gamemodel.action.Action)new PlayAnimation(AnimationHashes.Attack) { targetAnimator = EyeAnimation, noFlip = true })
                .add((gamemodel.action.Action)createComboSequenceNormal)
                .addThinkFinishedEvent(gotoAttackEnd);

            createState((int)EBState.ComboNormal).add((gamemodel.action.Action)createComboSequenceHard).addThinkFinishedEvent(gotoWait);


            //ボール回転しながら発射.
            var createRotateBulletRSequence = new Sequence()
                .add((gamemodel.action.Action)new LerpPosition(0.75f * 60) { useEasing = true, easing = EasingLerps.EasingInOutType.BackIn, isFixedPosition = true, target = new Vector3(0, -120f, 0) })
                .add((gamemodel.action.Action)new RequestEffect(EnemyEffect.Charge))
                .add((gamemodel.action.Action)new RequestCommonSE(CommonSE.BlastCharge,7), true)
                .add((gamemodel.action.Action)new Timer(60.0f))
                .add((gamemodel.action.Action)new CreateRotateBullet(15, 0.1f, 20f));

            // Each rotating attack eases to the fixed point (0, -120) with BackIn over 45, charges
            // for 60, then runs CreateRotateBullet. The four states differ only in the sign of the
            // second argument (0.1 or -0.1) and in the fourth argument; the variants that set the
            // fourth argument also lower the third from 20 to 16.
            createState((int)EBState.RotateBulletL).add((gamemodel.action.Action)new PlayAnimation(AnimationHashes.Attack) { targetAnimator = EyeAnimation, noFlip = true }).add((gamemodel.action.Action)createRotateBulletRSequence).addThinkFinishedEvent(gotoAttackEnd);


            var createRotateBulletLSequence = new Sequence()
            .add((gamemodel.action.Action)new LerpPosition(0.75f * 60) { useEasing = true, easing = EasingLerps.EasingInOutType.BackIn, isFixedPosition = true, target = new Vector3(0, -120f, 0) })
            .add((gamemodel.action.Action)new RequestEffect(EnemyEffect.Charge))
                .add((gamemodel.action.Action)new RequestCommonSE(CommonSE.BlastCharge,7), true)
            .add((gamemodel.action.Action)new Timer(60.0f))
            .add((gamemodel.action.Action)new CreateRotateBullet(15, -0.1f, 20f));

            createState((int)EBState.RotateBulletR).add((gamemodel.action.Action)new PlayAnimation(AnimationHashes.Attack) { targetAnimator = EyeAnimation, noFlip = true }).add((gamemodel.action.Action)createRotateBulletLSequence).addThinkFinishedEvent(gotoAttackEnd);

            var createRotateBulletLRSequence = new Sequence()
                .add((gamemodel.action.Action)new LerpPosition(0.75f * 60) { useEasing = true, easing = EasingLerps.EasingInOutType.BackIn, isFixedPosition = true, target = new Vector3(0, -120f, 0) })
                .add((gamemodel.action.Action)new RequestEffect(EnemyEffect.Charge))
                .add((gamemodel.action.Action)new RequestCommonSE(CommonSE.BlastCharge,7), true)
                .add((gamemodel.action.Action)new Timer(60.0f))
                .add((gamemodel.action.Action)new CreateRotateBullet(15, 0.1f, 16f,true));

            createState((int)EBState.RotateBulletLR).add((gamemodel.action.Action)new PlayAnimation(AnimationHashes.Attack) { targetAnimator = EyeAnimation, noFlip = true }).add((gamemodel.action.Action)createRotateBulletLRSequence).addThinkFinishedEvent(gotoAttackEnd);

            var createRotateBulletRLSequence = new Sequence()
                .add((gamemodel.action.Action)new LerpPosition(0.75f * 60) { useEasing = true, easing = EasingLerps.EasingInOutType.BackIn, isFixedPosition = true, target = new Vector3(0, -120f, 0) })
                .add((gamemodel.action.Action)new RequestEffect(EnemyEffect.Charge))
                .add((gamemodel.action.Action)new RequestCommonSE(CommonSE.BlastCharge,7), true)
                .add((gamemodel.action.Action)new Timer(60.0f))
                .add((gamemodel.action.Action)new CreateRotateBullet(15, -0.1f, 16f,true));

            createState((int)EBState.RotateBulletRL).add((gamemodel.action.Action)new PlayAnimation(AnimationHashes.Attack) { targetAnimator = EyeAnimation, noFlip = true }).add((gamemodel.action.Action)createRotateBulletRLSequence).addThinkFinishedEvent(gotoAttackEnd);



            // createCircle runs once, then chaseBall follows as a non-parallel step flagged
            // isAlways, moving the ball toward the player.
            var createCircleSquence = new Sequence()
                .add(createCircle)
                .add(chaseBall, isParallel: false, isAlways: true);

            // CreateCircle has a wait of 60 × 3. CreateCircleNormal below only spawns the ring and
            // waits 60 × 5, with no chasing.
            createState((int)EBState.CreateCircle)
                .add((gamemodel.action.Action)new RequestCommonSE(CommonSE.BlastCharge,7))
                .add((gamemodel.action.Action)new PlayAnimation(AnimationHashes.Attack) { targetAnimator = EyeAnimation, noFlip = true })
                .add((gamemodel.action.Action)createCircleSquence).wait(60 * 3)
                .addThinkFinishedEvent(gotoAttackEnd);


            createState((int)EBState.CreateCircleNormal)
                .add((gamemodel.action.Action)new RequestCommonSE(CommonSE.BlastCharge,7))
                .add((gamemodel.action.Action)new PlayAnimation(AnimationHashes.Attack) { targetAnimator = EyeAnimation, noFlip = true })
                .add(createCircle).wait(60 * 5)
                .addThinkFinishedEvent(gotoAttackEnd);

            // Die closes the eye, waits 180 and then calls finishBossDie; onDie enters this state.
            createState((int)EBState.Die)
                .add((gamemodel.action.Action)new PlayAnimation(Close) { targetAnimator = EyeAnimation, noFlip = true })
                .add((gamemodel.action.Action)new Timer(60.0f * 3))
                .addThinkFinishedEvent(finishBossDie);


            // gotoWait reads thinkTable.level, so the table is built here, before Appear can
            // finish and call gotoWait.
            setupThink();
        }

        /// <summary>
        /// Moves toward the player at 0.5 per unit of deltaTime. If that step reaches or passes the
        /// player in the XY plane, the ball snaps onto playerPosition instead of overshooting;
        /// otherwise the step is added along the direction to the player. Example: with deltaTime 1
        /// the step is 0.5, so a distance of 0.3 snaps, and a distance of 10 leaves 9.5.
        /// </summary>
        private void chaseBall()
        {
            var d = playerPosition - position;
            var magnitude = d.magnitudeXY();

            var moveToDistance = 0.5f * deltaTime;

            if (moveToDistance >= d.magnitudeXY())
            {
                position = playerPosition;
                return;
            }

            var moveTo = d.normalized * moveToDistance;

            position += moveTo;
        }

        /// <summary>
        /// Think event of Wait: counts thinkTimer down by deltaTime, and once it is at or below
        /// zero runs the table at the level from getThinkLevel. The timer is not reset here;
        /// gotoWait sets it to 30 or 60 when an attack returns to Wait. With 60 and a deltaTime of
        /// 1, that is 60 steps of idling.
        /// </summary>
        private void think()
        {
            thinkTimer -= deltaTime;
            if (thinkTimer <= 0)
            {
                thinkTable.level = getThinkLevel();
                thinkTable.execute();
            }
        }


        /// <summary>
        /// Clears the list, then spawns seven circle bullets at angles of 2π/7 × i for i = 0 to 6,
        /// which is about 0, 0.898, 1.795 and so on up to 5.386 rad.
        /// </summary>
        private void createCircle()
        {
            circles.Clear();
            var rad = Mathf.PI * 2 / 7f;

            for (int i = 0; i < DIV_BULLET; ++i)
            {
                createCircle(rad * i);
            }
        }

        /// <summary>
        /// Takes a circle bullet from the pool and sets its direction, level and owner. It starts
        /// fully transparent and fades to white over 60, and is recorded in circles for
        /// resetDamage.
        /// </summary>
        private void createCircle(float angle)
        {
            var bullet = circlePool.request<BulletCircle>(GameManager.temp);
            bullet.moveDirection = angle;
            bullet.level = level;
            bullet.owner = this;
            bullet.cachedSprite.color = new Color(0f, 0f, 0f, 0f);
            bullet.cachedSprite.DOColor(Color.white, 60f);
            circles.Add(bullet);
        }

        private Manager thinkTable { get; set; }

        /// <summary>
        /// Groups the attack states into three Random tables for think levels 0, 1 and 2, linked
        /// with next. Only thinkA is added to the manager; the other two are reached through that
        /// chain.
        /// </summary>
        private void setupThink()
        {
            thinkTable = new Manager(this);

            // miniLazer selects the Stomp state.
            var miniLazer = new app.think.State((int)EBState.Stomp).once(0);

            var comboHard = new app.think.State((int)EBState.ComboHard).once(0);//コンボ
            var comboNormal = new app.think.State((int)EBState.ComboNormal).once(0);//コンボ

            var boundA = new app.think.State((int)EBState.BoundA).once(1);
            var boundB = new app.think.State((int)EBState.BoundB).once(1);
            var boundC = new app.think.State((int)EBState.BoundC).once(1);
            var boundD = new app.think.State((int)EBState.BoundD).once(1);

            var boundEasyA = new app.think.State((int)EBState.BoundEasyA).once(1);
            var boundEasyB = new app.think.State((int)EBState.BoundEasyB).once(1);
            var boundEasyC = new app.think.State((int)EBState.BoundEasyC).once(1);

            var rotateBulletRL = new app.think.State((int)EBState.RotateBulletRL).timer(2,60.0f * 10);
            var rotateBulletLR = new app.think.State((int)EBState.RotateBulletLR).timer(2,60.0f * 10);
            var rotateBulletR = new app.think.State((int)EBState.RotateBulletR).once(2);
            var rotateBulletL = new app.think.State((int)EBState.RotateBulletL).once(2);

            var bulletStraight = new app.think.State((int)EBState.CreateBulletStraight).once(2);
            var bulletCircle = new app.think.State((int)EBState.CreateCircleNormal).once(4);//※気合い
            var bulletCircleL = new app.think.State((int)EBState.CreateCircle).once(4);//※岩盤

            ////level1
            //規則性A
            var thinkA = new Random()
                .level(0)
                .add(miniLazer,50)
                .add(bulletStraight,50)
                .add(boundEasyA,25)
                .add(boundEasyB,25);

            //規則性B
            var thinkB = new Random()
                .level(1)
                .add(comboNormal,50)
                .add(bulletCircle,50)
                .add(rotateBulletL, 25)
                .add(rotateBulletR, 25)
                .add(boundEasyC, 25);

            var thinkC = new Random()
                .level(2)
                .add(comboHard,50)
                .add(boundA,25)
                .add(boundB,25)
                .add(boundC,25)
                .add(boundD,25)
                .add(rotateBulletLR, 25)
                .add(rotateBulletRL, 25)
                .add(bulletCircleL,50);


            thinkA.next(thinkB).next(thinkC);
            thinkTable.add(thinkA);
        }



        public void createLayline(Vector3[] positions, List<PooledObject> laylines)
        {
            for (int i = 0; i < positions.Length - 1; ++i)
            {
                var layline = laylinePool.request<PooledObject>(GameManager.temp);
                laylines.Add(layline);
                var spriteRenderer = layline.GetComponent<SpriteRenderer>();
                var size = spriteRenderer.size;
                layline.transform.position = positions[i] + offset;
                var pos = positions[i + 1] - positions[i];
                size.x = pos.magnitudeXY();
                layline.transform.rotation = Quaternion.Euler(0.0f, 0.0f, pos.radZ().deg());
                spriteRenderer.size = size;

                spriteRenderer.color = new Color(0, 0, 0, 0);
                DOTween.Sequence().Append(spriteRenderer.DOColor(Color.white, 60.0f)).AppendInterval(1.0f).Append(spriteRenderer.DOColor(new Color(0, 0, 0, 0), 60.0f));
            }
        }

        /// <summary>
        /// First step of the stomp: the ease uses the player position taken at this moment, not a
        /// moving target.
        /// </summary>
        void setupTargetPosition()
        {
            targetPos = playerPosition;
        }

        /// <summary>
        /// Fires the ring of seven with no angular offset.
        /// </summary>
        void createBulletPatternA()
        {
            SEManager.Instance.RequestSE(CommonSE.BlastReady);
            createBulletCore(0);
        }

        /// <summary>
        /// Fires the ring rotated by half the spacing: 360/7 ≈ 51.43°, so the offset is about
        /// 25.71°, and each bullet flies between two bullets of pattern A.
        /// </summary>
        void createBulletPatternB()
        {
            SEManager.Instance.RequestSE(CommonSE.BlastReady);
            var kInterval = (360.0f / DIV_BULLET).rad();
            createBulletCore(kInterval * 0.5f);
        }

        void createHomingPatternA()
        {
            createHomingCore(-Mathf.PI / 2.0f);
        }

        /// <summary>
        /// Fires two homing bullets aimed at -π/4 and -3π/4 rad, that is -45° and -135°.
        /// </summary>
        void createHomingPatternB()
        {
            createHomingCore((-Mathf.PI / 2.0f) * 0.5f);
            createHomingCore((-Mathf.PI / 2.0f) * 1.5f);
        }

        /// <summary>
        /// Spawns one pooled homing bullet at cog2, facing and moving at rad, with the boss level.
        /// </summary>
        void createHomingCore(float rad)
        {
            var bullet = homingPool.request<BulletHoming>(GameManager.temp);
            bullet.rotationZ = bullet.moveDirection = rad;
            bullet.transform.position = cog2;
            bullet.level = level;
        }

        /// <summary>
        /// Spawns seven straight bullets at cog2 at angles of kInterval × i + offset rad. Inside
        /// this method the parameter offset hides the layline offset property.
        /// </summary>
        public void createBulletCore(float offset)
        {
            float kInterval = (360.0f / DIV_BULLET).rad();
            for (int i = 0; i < DIV_BULLET; ++i)
            {
                var bullet = straightPool.request<BulletStraight>(GameManager.temp);
                bullet.rotationZ = bullet.moveDirection = kInterval * i + offset;
                bullet.transform.position = cog2;
                bullet.level=level;
            }
        }

        void setupBigLazer()
        {
            targetPos.x = playerPosition.x;
            targetPos.y = 50.0f;
        }

        void setupBigLazerLoop()
        {
            if (playerPosition.x > position.x)
            {
                targetPos.y = position.y;
                targetPos.x = position.x + 4f.block();
            }
            else
            {
                targetPos.y = position.y;
                targetPos.x = position.x - 4f.block();
            }
        }

        private float thinkTimer { get; set; } = 0;

        /// <summary>
        /// Sets the idle time before the next choice, 30 at level 2 and 60 at other levels, then
        /// enters Wait.
        /// </summary>
        void gotoWait()
        {
            if (thinkTable.level == 2)
            {
                //もっと難しく.
                thinkTimer = 30;
            }
            else
            {
                thinkTimer = 60;
            }

            this.setState(EBState.Wait);
        }

        void gotoAttackEnd()
        {
            this.setState(EBState.AttackEnd);
        }

        /// <summary>
        /// Builds a bound path. The ball eases to posList[0] over 60 with BackIn, then waits
        /// waitTimer while a Layline action runs beside the wait. For each later point it hops
        /// there over 16 and on landing requests a side collision, shakes the camera, plays the
        /// stomp sound, squashes and pauses 20. posList must hold at least one point; four points
        /// give three hops.
        /// </summary>
        private Sequence createBoundAction(Vector3[] posList,float waitTimer = 120.0f)
        {
            var boundSequence = new Sequence();

            boundSequence.add((gamemodel.action.Action)new LerpPosition(60) { isFixedPosition = true, target = posList[0], useEasing = true, easing = EasingLerps.EasingInOutType.BackIn }, false);

            boundSequence
                .add((gamemodel.action.Action)new Timer(waitTimer), false)
                .add((gamemodel.action.Action)new Layline(posList), true);

            for (int i = 1; i < posList.Length; ++i)
            {
                var sequence = boundSequence.add((gamemodel.action.Action)new LerpPosition(16) { isFixedPosition = true, target = posList[i] }, false);
                sequence
                    .add((gamemodel.action.Action)new RequestCollision(CollisionJudge.Side) { always = true }, true)
                    .add((gamemodel.action.Action)new RequestCameraShake(2.5f, 0.2f), false)
                    .add((gamemodel.action.Action)new RequestCommonSEOld(CommonSE.Stomp), false)
                    .add((gamemodel.action.Action)new Scale(10.0f, new Vector3(1.0f, 0.5f, 1.0f)), true)
                    .add((gamemodel.action.Action)new Timer(20.0f), true);
            }

            return boundSequence;
        }

        private Sequence stompSequence { get; set; }

        /// <summary>
        /// Shadow size goes from 1 at height 0 to 0.5 at StompHeight, as 0.5 + 0.5 × (112 - y) /
        /// 112; for example y = 56 gives 0.75.
        /// </summary>
        void updateStompShadow()
        {
            var stompHeight = this.SpriteTransform.localPosition.y;
            shadow.setSize(0.5f + 0.5f * ((StompHeight - stompHeight) / StompHeight));
        }

        /// <summary>
        /// Enters Die, plays an explosion and flashes the two linked sprites orange over 60 before
        /// fading them out over 120. It also fades the shadow and Lighting and disposes everything
        /// taken from the four pools, so bullets and guide lines do not outlive the boss.
        /// </summary>
        protected override void onDie(GameModel owner)
        {
            base.onDie(owner);
            GetComponent<AfterImagerController>().stop();
            this.setState(EBState.Die);
            requestEffect(EnemyEffect.Explotion);
            DOTween.Sequence().Append(LinkedSprites[0].DOColor(ColorResource.orange, 60f))
                .Append(LinkedSprites[0].DOColor(new Color(0, 0, 0, 0), 120))
                ;
            DOTween.Sequence().Append(LinkedSprites[1].DOColor(ColorResource.orange, 60f))
                .Append(LinkedSprites[1].DOColor(new Color(0, 0, 0, 0), 120))
                ;

            BgmManager.Instance?.stopBGM();
            shadow.GetComponent<SpriteRenderer>().DOColor(new Color(0, 0, 0, 0), 120);
            Lighting.DOColor(new Color(0, 0, 0, 0), 120);
            laylinePool.disposeAll();
            circlePool.disposeAll();
            homingPool.disposeAll();
            straightPool.disposeAll();
            BgmManager.Instance?.stopBGM();

            // Plays the GiantBomb sound every 300 ms; AddTo ties the subscription to the
            // GameObject, so it stops when the object is destroyed.
            Observable.Interval(System.TimeSpan.FromMilliseconds(300)).Subscribe(_ =>
            {
                SEManager.Instance.RequestSE(CommonSE.GiantBomb);
            }).AddTo(gameObject);
            
            SystemManager.Instance.achievement.setAchievement(Achievement.Flag.RuinBoss);
            
        }

        /// <summary>
        /// Each frame cog2 is recomputed, so bullets spawn 16 below the current cog, and the shadow
        /// is moved to the body.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            cog2 = cog;
            cog2.y -= 16.0f;
            this.shadow.transform.position = position;
        }
        /// <summary>
        /// Creates the shadow that Update, updateStompShadow and onDie use, with a base size of
        /// 128.
        /// </summary>
        protected override void start()
        {
            base.start();
            shadow = GameManager.Instance.createShadow();
            shadow.setBaseSize(128.0f);
        }

        /// <summary>
        /// Values are the integer IDs passed to createState, setState and think.State, so each must
        /// stay unique; startStateID uses Appear.
        /// </summary>
        private enum EBState : int
        {
            Wait = 0,
            Damage = 1,
            DamageEnd = 2,
            AttackEnd = 3,
            Stomp = 4,
            BoundA = 5,
            BoundB = 6,
            BoundC = 7,
            BoundD = 8,
            BoundEasyA = 9,
            BoundEasyB = 10,
            BoundEasyC = 11,
            BoundEasyD = 12,
            BigLazerStart = 13,
            BigLazerLoop = 14,
            CreateBulletStraight = 15,
            CreateBulletHomingB = 16,
            CreateCircle = 17,
            CreateCircleNormal = 18,
            ComboNormal = 19,
            ComboHard = 20,
            RotateBulletR = 21,
            RotateBulletL = 22,
            RotateBulletLR = 23,
            RotateBulletRL = 24,
            Die = 25,
            Appear = 26,
        }
    }
}
