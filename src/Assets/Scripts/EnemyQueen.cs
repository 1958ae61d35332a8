/*
 * Runs a boss fight in which the queen commands two shurikens, two hands and a lightning line
 * through a state machine built once in Awake. Each state chains actions (moves, timers, effects,
 * collisions, sounds) and names a callback for when it finishes. Most callbacks return to
 * gotoWait, which picks a think level from remaining HP and difficulty, sets the think timer and
 * enters Wait or Idle. Those two states hand control to think, which runs the weighted tables from
 * setupThink to choose the next attack. Many sequences are shared between states, so the order in
 * which Awake builds them matters. Bullets come from three object pools, which onDie empties.
 */
using app.manager;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Tilemaps;
using action = app.gamemodel.action;

namespace app.enemy
{
    public class EnemyQueen : Enemy
    {
        /// <summary>
        /// The two shurikens carry most attacks; Awake copies the boss level into them and places
        /// them at BasePosL and BasePosR.
        /// </summary>
        [SerializeField]
        EnemyShuriken ShurikenL = default;
        [SerializeField]
        EnemyShuriken ShurikenR = default;
        [SerializeField]
        Transform Head = default;
        /// <summary>
        /// Each of these hash properties is recomputed on every read, because it is an
        /// expression-bodied property and not a stored field.
        /// </summary>
        private int AttackBeam => Animator.StringToHash("AttackBeam");
        private int AttackR => Animator.StringToHash("AttackR");
        private int AttackL => Animator.StringToHash("AttackL");
        [SerializeField]
        Vector3 BasePosL = Vector3.zero;
        [SerializeField]
        Vector3 BasePosR = Vector3.zero;
        /// <summary>
        /// Start points and route data for the homing-bullet attacks; index 0 is where each
        /// shuriken moves first, and the whole array goes to CreateHomingBullet.
        /// </summary>
        [SerializeField]
        Vector3[] HomingBulletPositionL;
        [SerializeField]
        Vector3[] HomingBulletPositionR;
        [SerializeField]
        Vector3[] HomingBulletPositionLB;
        [SerializeField]
        Vector3[] HomingBulletPositionRB;
        [SerializeField]
        Vector3[] BarrierPositionL;
        [SerializeField]
        Vector3[] BarrierPositionR;
        /// <summary>
        /// Paths for the electric attacks; createElectric sends each shuriken to element 0 and then
        /// along the whole array once.
        /// </summary>
        [SerializeField]
        Vector3[] ElectricPathL;
        [SerializeField]
        Vector3[] ElectricPathR;
        [SerializeField]
        Vector3[] ElectricPathLB;
        [SerializeField]
        Vector3[] ElectricPathRB;
        [SerializeField]
        Vector3[] ElectricPathLC;
        [SerializeField]
        Vector3[] ElectricPathRC;
        [SerializeField]
        Vector3[] ElectricPathLD;
        [SerializeField]
        Vector3[] ElectricPathRD;
        [SerializeField]
        Vector3[] ElectricPathLE;
        [SerializeField]
        Vector3[] ElectricPathRE;
        /// <summary>
        /// createRotateAction reads elements 0 and 1 and swaps them for the reverse variant, so it
        /// needs at least two entries.
        /// </summary>
        [SerializeField]
        Vector3[] RotatePath;
        /// <summary>
        /// createStraightBulletAction moves each shuriken to element 0 and then to element 1, so
        /// each array needs at least two entries.
        /// </summary>
        [SerializeField]
        Vector3[] StraightPathL;
        [SerializeField]
        Vector3[] StraightPathR;
        [SerializeField]
        Vector3[] StraightPathLB;
        [SerializeField]
        Vector3[] StraightPathRB;
        [SerializeField]
        Vector3[] StraightPathLC;
        [SerializeField]
        Vector3[] StraightPathRC;
        /// <summary>
        /// The DelayExplosion state reads elements 0 and 1 of each of these four arrays as the ends
        /// of an explosion line.
        /// </summary>
        [SerializeField]
        Vector3[] ExplosionPathL;
        [SerializeField]
        Vector3[] ExplosionPathR;
        [SerializeField]
        Vector3[] ExplosionPathL2;
        [SerializeField]
        Vector3[] ExplosionPathR2;
        [SerializeField]
        GameModel HandL = default;
        [SerializeField]
        GameModel HandR = default;
        /// <summary>
        /// Starts true, and only the tween started by resetColors sets it to false; while it is
        /// true, Update grants damage and bad-status immunity every frame.
        /// </summary>
        private bool isInvinsible { get; set; } = true;
        [SerializeField]
        public bullet.BulletStraight BulletStraight = default;
        [SerializeField]
        public bullet.BulletStraight BulletHoming = default;
        [SerializeField]
        public bullet.BulletDelayExplosion BulletDelayExplosition = default;
        [SerializeField]
        SpriteRenderer Lighting = default;
        [SerializeField]
        GameObject Human = default;
        int Sleep => Animator.StringToHash(nameof(Sleep));
        /// <summary>
        /// Values are cast to int as state IDs for createState and for think.State entries, so the
        /// order of the members sets those IDs.
        /// </summary>
        enum EQState
        {
            Wait
            , Damage
            , AttackHomingBulletA
            , AttackHomingBulletB
            , Barrier
            , ElectricA
            , ElectricB
            , ElectricC
            , ElectricD
            , ElectricE
            , RotateA
            , RotateB
            , StraightA
            , StraightB
            , StraightC
            , Beam
            , AttackR
            , AttackL
            , Homing
            , DelayExplosion
            , Idle
            , Setup
            , Die
        }
        /// <summary>
        /// Builds a new near-black colour on each read; setupSpritesColor uses it to darken the
        /// sprites before the fight starts.
        /// </summary>
        Color darkGrey => new Color(0.1f, 0.1f, 0.1f);

        /// <summary>
        /// These sequences are built once in Awake and reused by several states and combos, so they
        /// must exist before anything adds them.
        /// </summary>
        private app.gamemodel.action.Sequence seqAttackL { get; set; }
        private app.gamemodel.action.Sequence seqAttackR { get; set; }
        private app.gamemodel.action.Sequence seqBeam { get; set; }
        private app.gamemodel.action.Action seqAttackLRCombo { get; set; }
        private app.gamemodel.action.Action seqAttackRLCombo { get; set; }
        private app.gamemodel.action.Sequence seqBeamCombo { get; set; }

        private bool battleStarted { get; set; }
        /// <summary>
        /// One pool for each bullet prefab, all created in Awake under GameManager.temp; onDie
        /// disposes all three.
        /// </summary>
        private ObjectPool straightPool { get; set; }
        private ObjectPool explosionPool { get; set; }
        private ObjectPool homingPool { get; set; }

        /// <summary>
        /// Only thinkTable.level decides this, and gotoWait sets that level to 1 at 70% HP or less,
        /// to 2 at 40% or less, and always to 2 on Hard or VeryHard.
        /// </summary>
        public bool isAwaken() => thinkTable.level >= 1;

        /// <summary>
        /// Activates object slot 0 at the right hand; the left-hand version uses slot 1.
        /// </summary>
        void attackREffect()
        {
            activateObject(0, HandR.position);
        }
        void attackLEffect()
        {
            activateObject(1, HandL.position);
        }

        /// <summary>
        /// Runs base.Awake, then sets up pools and levels, builds every state and sequence, builds
        /// the think tables, and sets up the awakening watcher; the fight starts in the Setup
        /// state.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            isNoTerrainHit = true;
            straightPool = new ObjectPool(BulletStraight, GameManager.temp);
            explosionPool = new ObjectPool(BulletDelayExplosition, GameManager.temp);
            homingPool = new ObjectPool(BulletHoming, GameManager.temp);
            autoDieDisabled = true;
            // The boss level comes from SystemManager, and each child that fights for the queen
            // copies it so that all parts share one level.
            this.level = Singleton<SystemManager>.Instance.bossLevel;
            ShurikenL.level = this.level;
            ShurikenR.level = this.level;
            Layline.level = this.level;
            HandR.level = this.level;
            HandL.level = this.level;

            this.createStateList<EQState>(-1);


            //開始ムービー
            var seqStartup = new app.gamemodel.action.Sequence()
                .addAwaiter(checkStart)
                .add(() =>
                {
                    // Player control stays bound from the moment checkStart passes until the Setup
                    // finalizer releases it.
                    GameManager.player.bindControl = true;
                })
                .add(ShurikenL.ChildSprite.DOColor(Color.white, 120f), true)
                .add(ShurikenR.ChildSprite.DOColor(Color.white, 120f), true)
                .addAwaiter(setCameraOffset, true)
                .add(resetShurikenColor)
                .add(setupTile, true)
                .addAwaiter(resetCameraOffset, true)
                .add(new app.gamemodel.action.RequestCommonSE(3, 12), true)
                .add(() => { ShurikenL.wakeup(); }, true)
                .add(() => { ShurikenR.wakeup(); }, true)
                ;
            // After the intro, the finalizer releases the player and starts BGM 0, and gotoWait
            // picks the first think level.
            createState((int)EQState.Setup)
                .add(seqStartup)
                .addFinalizer(() => {
                    GameManager.player.bindControl = false;
                    Singleton<BgmManager>.Instance.play(0);
                })
                .addThinkFinishedEvent(gotoWait);
            // Idle shows the Sleep animation and, like Wait, hands off to think when it finishes;
            // gotoWait picks Idle while the queen is not awakened.
            createState((int)EQState.Idle)
                .add(new app.gamemodel.action.PlayAnimation(Sleep))
                .addThinkFinishedEvent(think);

            // Core of the main beam: filter 8, effect 0, a 90-step wait, then sprite animation 0
            // turned by -90 degrees with beam collision 5, a 120-step hold with repeating camera
            // shake, and finally the sprite is stopped and the filter set back to 0.
            var seqBeam3 = new app.gamemodel.action.Sequence()
                .add(new app.gamemodel.action.ChangeFilter(8, 60f))
                .add(new app.gamemodel.action.RequestEffect(0), true)
                .add(new app.gamemodel.action.Timer(90f), true)
                .add(new app.gamemodel.action.RequestSpriteAnimation(0, 0) { offset = -90f.radian(), xOffset = -92, withScale = true })
                .add(new app.gamemodel.action.RequestCollision(5) { always = true }, true)
                .add(new app.gamemodel.action.Timer(120f), true)
                .add(new app.gamemodel.action.RequestSE(0, 0, 10f), true)
                .add(new app.gamemodel.action.RequestCameraShake(2.5f, 0.2f) { repeatTimer = 10f, always = true }, true)
                .add(new app.gamemodel.action.StopSpriteAnimation(0) { withScale = true })
                .add(new app.gamemodel.action.ChangeFilter(0, 30f), true)
                ;
            // Plays the beam animation without flip before the shared core; the Beam state,
            // seqBeamCombo and every awakened combo that uses it share this one instance.
            seqBeam = new app.gamemodel.action.Sequence()
                .add(new app.gamemodel.action.PlayAnimation(AttackBeam) { noFlip = true })
                .add(seqBeam3, true)
                ;

            // startDamage marks both shurikens as damaged on entry; after a 120-step timer,
            // resetDamage clears the marks and goes back through gotoWait.
            createState((int)EQState.Damage)
                .addSetupEvent(startDamage)
                .add(new app.gamemodel.action.Conditional(isAwaken, new app.gamemodel.action.PlayAnimation(Sleep)))
                .add(new app.gamemodel.action.Timer(120f))
                .addThinkFinishedEvent(resetDamage)
                ;

            // Right punch: after a 70-step wind-up it spawns the hand effect, shakes the camera,
            // plays a sound and turns on collision 6 owned by the right hand.
            var seqAttackR3 = new app.gamemodel.action.Sequence()
                .add(new app.gamemodel.action.Timer(70f))
                .add(attackREffect)
                .add(new app.gamemodel.action.RequestCameraShake(2.5f, 0.2f), true)
                .add(new app.gamemodel.action.RequestCommonSE(3, 1), true)
                .add(new app.gamemodel.action.RequestCollision(6) { owner = HandR }, true)
                ;
            // Must be assigned before createPunchCombo runs, because the combos read this property
            // when they are built.
            seqAttackR = new app.gamemodel.action.Sequence()
                .add(new app.gamemodel.action.PlayAnimation(AttackR))
                .add(seqAttackR3, true)
                ;
            createState((int)EQState.AttackR)
                .add(seqAttackR)
                .addThinkFinishedEvent(gotoWait);
            var seqAttackL3 =
                new app.gamemodel.action.Sequence()
                .add(new app.gamemodel.action.Timer(70f))
                .add(attackLEffect)
                .add(new app.gamemodel.action.RequestCameraShake(2.5f, 0.2f), true)
                .add(new app.gamemodel.action.RequestCommonSE(3, 1), true)
                .add(new app.gamemodel.action.RequestCollision(6) { owner = HandL }, true)
                ;
            seqAttackL = new app.gamemodel.action.Sequence()
                .add(new app.gamemodel.action.PlayAnimation(AttackL))
                .add(seqAttackL3, true)
                ;
            createState((int)EQState.AttackL)
                .add(seqAttackL)
                .addThinkFinishedEvent(gotoWait);
            // Built here, after seqAttackL and seqAttackR exist; createRotateAction and seqHoming3
            // read these two fields later, so they must be set first.
            seqAttackLRCombo = createPunchCombo(true);
            seqAttackRLCombo = createPunchCombo(false);


            // Waits 120 steps and then fires the main beam; the awakened Barrier, Straight and
            // Electric A/C states prepend it.
            seqBeamCombo = new app.gamemodel.action.Sequence()
                .add(new app.gamemodel.action.Timer(120f))
                .add(seqBeam)
                ;

            // Wait loops the Wait animation until think starts the next attack.
            createState((int)EQState.Wait)
                .add(new app.gamemodel.action.PlayAnimation(AnimationHashes.Wait))
                .addThinkFinishedEvent(think);


            // Both red tweens are created once here and added to the DelayExplosion sequence;
            // resetShurikenColor fades the lights back afterwards.
            Color targetColor = new Color(1, 0, 0);
            var tweenL = ShurikenL.Lighting.DOColor(targetColor, 30f);
            var tweenR = ShurikenR.Lighting.DOColor(targetColor, 30f);

            // Tints both shurikens red, moves them to the start of their first explosion path,
            // runs the path once and lays a delayed-explosion line from element 0 to element 1;
            // then it repeats this with the second pair of paths.
            var seqRedLineDelayExplosion = new app.gamemodel.action.Sequence()
                .add(tweenL)
                .add(tweenR, true)
                .add(new queen.action.MoveSinglePath(ExplosionPathL[0], ShurikenL, lerpSpeed: 120f), true)
                .add(new queen.action.MoveSinglePath(ExplosionPathR[0], ShurikenR, lerpSpeed: 120f), true)
                .add(new queen.action.MovePath(ExplosionPathL, ShurikenL, lerpSpeed: 10f, loopCount: 1))
                .add(new queen.action.MovePath(ExplosionPathR, ShurikenR, lerpSpeed: 10f, loopCount: 1), true)
                .add(new gamemodel.action.RequestCommonSE(3, 2), true)
                .add(new queen.action.DelayExplosition(ExplosionPathL[0], ExplosionPathL[1]))
                .add(new queen.action.DelayExplosition(ExplosionPathR[0], ExplosionPathR[1]), true)
                .add(new queen.action.MoveSinglePath(ExplosionPathL2[0], ShurikenL, lerpSpeed: 30f), true)
                .add(new queen.action.MoveSinglePath(ExplosionPathR2[0], ShurikenR, lerpSpeed: 30f), true)
                .add(new queen.action.MovePath(ExplosionPathL2, ShurikenL, lerpSpeed: 10f, loopCount: 1))
                .add(new queen.action.MovePath(ExplosionPathR2, ShurikenR, lerpSpeed: 10f, loopCount: 1), true)
                .add(new gamemodel.action.RequestCommonSE(3, 2), true)
                .add(new queen.action.DelayExplosition(ExplosionPathL2[0], ExplosionPathL2[1]))
                .add(new queen.action.DelayExplosition(ExplosionPathR2[0], ExplosionPathR2[1]), true)
                ;
            // The finalizer restores the shuriken light colours, so the red tint does not stay
            // after the state ends.
            createState((int)EQState.DelayExplosion)
                .add(seqRedLineDelayExplosion)
                .addFinalizer(resetShurikenColor)
                .addThinkFinishedEvent(gotoWait);

            //Home
            createHomingBulletAction(EQState.AttackHomingBulletA, HomingBulletPositionR, HomingBulletPositionL);
            createHomingBulletAction(EQState.AttackHomingBulletB, HomingBulletPositionRB, HomingBulletPositionLB);

            //Barrier
            var seqBarrierCore = new app.gamemodel.action.Sequence()
                .add(new queen.action.MoveSinglePath(BarrierPositionL[0], ShurikenL, lerpSpeed: 120f), true)
                .add(new queen.action.MoveSinglePath(BarrierPositionR[0], ShurikenR, lerpSpeed: 120f), true)
                .add(new queen.action.Barrier(BarrierPositionL[0], ShurikenL))
                .add(new queen.action.Barrier(BarrierPositionR[0], ShurikenR), true)
                ;
            // When awakened, the beam combo plays first; then both shurikens move to
            // BarrierPositionL[0] and BarrierPositionR[0] and raise barriers there.
            createState((int)EQState.Barrier)
                .add(new app.gamemodel.action.Conditional(isAwaken, seqBeamCombo))
                .add(seqBarrierCore)
                .addThinkFinishedEvent(gotoWait)
                ;
            //Straight
            createStraightBulletAction(EQState.StraightA, StraightPathR, StraightPathL);
            // Passes timing 30, offset speed -0.1 and lerp speed 480, so the bullet wait in
            // createStraightBulletAction is 480 - 120 = 360 steps.
            createStraightBulletAction(EQState.StraightB, StraightPathRB, StraightPathLB, 30, -0.1f, 480f);
            createStraightBulletAction(EQState.StraightC, StraightPathRC, StraightPathLC, 30, -0.15f, 320);
            createStraightBulletAction(EQState.StraightA, StraightPathR, StraightPathL);

            //ビーム
            var seqBeamLine = new app.gamemodel.action.Sequence()
                .add(new app.gamemodel.action.RequestEffect(1))
                .add(new app.gamemodel.action.RequestEffect(2), true)
                .add(new app.gamemodel.action.RequestCommonSE(3, 7), true)
                .add(new queen.action.MoveSinglePath(BasePosL, ShurikenL, lerpSpeed: 120f), true)
                .add(new queen.action.MoveSinglePath(BasePosR, ShurikenR, lerpSpeed: 120f), true)
                .add(requestShurikenBeam)
                .add(new app.gamemodel.action.Timer(60f), true)
                .add(new app.gamemodel.action.RequestSE(0, 0, 10f), true)
                .add(new app.gamemodel.action.RequestCollision(5))
                ;
            // Raises the aura, returns the shurikens to their base positions, starts a beam sprite
            // on each, holds it for 60 steps with collision 5, and then runs the queen's own beam.
            createState((int)EQState.Beam)
                .add(seqBeamLine)
                .add(seqBeam)
                .addThinkFinishedEvent(gotoWait)
                ;

            //電撃
            createElectric(EQState.ElectricA, ElectricPathR, ElectricPathL, seqBeamCombo);
            // Electric B, D and E each build their own punch combo with timings 60 and 30, while A
            // and C share seqBeamCombo.
            createElectric(EQState.ElectricB, ElectricPathRB, ElectricPathLB, createPunchCombo(true, 60f, 30f));
            createElectric(EQState.ElectricC, ElectricPathRC, ElectricPathLC, seqBeamCombo);
            createElectric(EQState.ElectricD, ElectricPathRD, ElectricPathLD, createPunchCombo(true, 60f, 30f));
            createElectric(EQState.ElectricE, ElectricPathRE, ElectricPathLE, createPunchCombo(false, 60f, 30f));

            // Turns on always-on collision 2 for both shurikens after a 60-step wait.
            var seqRoateBase = new app.gamemodel.action.Sequence()
                .add(new app.gamemodel.action.Timer(60f))
                .add(new app.gamemodel.action.RequestCollision(2) {always = true, owner = ShurikenL})
                .add(new app.gamemodel.action.RequestCollision(2) {always = true, owner = ShurikenR}, true)
                ;
            // This is the same instance as seqRoateBase and not a copy, so RotateA, RotateB and
            // seqHoming3 all add one shared sequence.
            var seqRotate = seqRoateBase;
            createRotateAction(EQState.RotateA, seqRotate, false);
            createRotateAction(EQState.RotateB, seqRotate, true);

            // Waits until both shurikens report default speed, then sets their accel flag on every
            // update while the rotate collisions, the awakened left-right combo and the homing
            // movement of both shurikens run.
            var seqHoming3 = new app.gamemodel.action.Sequence()
                .add(new app.gamemodel.action.WaitUntil(ShurikenL.isDefaultSpeed))
                .add(new app.gamemodel.action.WaitUntil(ShurikenR.isDefaultSpeed), true)
                .add(new app.gamemodel.action.GeneralEvent() { always=true, onUpdate = accel })
                .add(seqRotate, true)
                .add(new app.gamemodel.action.Conditional(isAwaken, seqAttackLRCombo), true)
                .add(new queen.action.Homing(maxSpeed: 2f, angleAccel: 0.035f, speedRadMax: 0.025f, accel: 0.0001f, shuriken: ShurikenL), true)
                .add(new queen.action.Homing(maxSpeed: 2f, angleAccel: 0.035f, speedRadMax: 0.025f, accel: 0.0001f, shuriken: ShurikenR), true)
                ;
            // add is chained onto seqHoming3 here, so seqHoming2 extends it with a sound that
            // loops every 20 steps and a 180-step timer.
            var seqHoming2 = seqHoming3
                .add(new gamemodel.action.RequestCommonSE(3, 2) { loopTimer = 20f, always = true }, true)
                .add(new app.gamemodel.action.Timer(180), true);
            createState((int)EQState.Homing)
                .add(seqHoming2)
                .addThinkFinishedEvent(gotoWait)
                ;

            // Holds for 180 steps after death, then shows the human object and ends the repeating
            // death sound that onDie started.
            createState((int)EQState.Die)
                .add(new app.gamemodel.action.PlayAnimation(AnimationHashes.Wait) { noFlip = true })
                .add(new app.gamemodel.action.Timer(180f))
                .addThinkFinishedEvent(() =>
                {
                    Human.SetActive(true);
                    seCall?.Dispose();
                });

            thinkTable = new think.Manager(this);
            setupThink();
            // Both shurikens start at their base positions, which the beam attack moves them back
            // to later.
            ShurikenL.transform.position = BasePosL;
            ShurikenR.transform.position = BasePosR;
            // Fires each time isAwaken changes to true: the sprites fade to white (resetColors
            // ends invincibility when the fade completes), and the lighting, effect 3, BGM 2 and
            // sound mark the awakening.
            this.ObserveEveryValueChanged(_ => isAwaken())
                .Where(x => x)
                .Subscribe(_ =>
                {
                    resetColors();
                    requestEffect(3);
                    Lighting.DOColor(ShurikenL.lightingColor, 30f);
                    Singleton<BgmManager>.Instance.play(2);
                    Singleton<SEManager>.Instance.RequestSE(3, 12);
                }).AddTo(gameObject);
            startStateID = (int)EQState.Setup;
            // Darkens every sprite and clears the lights; the intro and resetColors later fade
            // them back in.
            setupSpritesColor();
        }
        /// <summary>
        /// Builds an electric attack: move both shurikens to their path starts, turn on the
        /// lightning line, wait 60 steps, start a looping warning sound, then run both paths once
        /// at a speed that depends on distance. The given action runs first only while awakened.
        /// </summary>
        private void createElectric(EQState stateID, Vector3[] pathR, Vector3[] pathL, app.gamemodel.action.Action action)
        {
                var seqWarn = new app.gamemodel.action.Sequence()
                .add(new queen.action.MoveSinglePath(pathL[0], ShurikenL, lerpSpeed: 120f))
                .add(new queen.action.MoveSinglePath(pathR[0], ShurikenR, lerpSpeed: 120f), true)
                .add(activateLayline)
                .add(new app.gamemodel.action.Timer(60f))
                .add(new app.gamemodel.action.RequestCommonSE(3, 11) { always = true, loopTimer = 20f });

            // seq1 and seq2 are the same chain extended through add, so the finished state runs
            // all of seqWarn plus both path moves.
            var seq1 = seqWarn
                .add(new queen.action.MovePath(pathL, ShurikenL, lerpSpeed: 20f, loopCount: 1) { dependsOnDistance = true }, true);
            var seq2 = seq1
                .add(new queen.action.MovePath(pathR, ShurikenR, lerpSpeed: 20f, loopCount: 1) { dependsOnDistance = true }, true);
            // The finalizer calls Layline.finish, so the line is ended even when the state
            // finishes by another path.
            createState((int)stateID)
                .add(new app.gamemodel.action.Conditional(isAwaken, action))
                .add(seq2)
                .addFinalizer(deactivateLayline)
                .addThinkFinishedEvent(gotoWait)
                ;
        }

        /// <summary>
        /// isLR true gives wait A, left punch, wait B, right punch; false swaps the punches. It
        /// reads the current seqAttackL and seqAttackR, so both must already be built.
        /// </summary>
        private app.gamemodel.action.Action createPunchCombo(bool isLR, float timingA = 60f, float timingB = 60f)
        {
            if (isLR)
            {
                return new app.gamemodel.action.Sequence()
                .add(new app.gamemodel.action.Timer(timingA))
                .add(seqAttackL)
                .add(new app.gamemodel.action.Timer(timingB))
                .add(seqAttackR);
            }
            else
            {
                return new app.gamemodel.action.Sequence()
                .add(new app.gamemodel.action.Timer(timingA))
                .add(seqAttackR)
                .add(new app.gamemodel.action.Timer(timingB))
                .add(seqAttackL);
            }
        }

        /// <summary>
        /// reverse picks z0 = 1 and z1 = 0, so the two RotatePath points swap; the left shuriken
        /// starts at 90 degrees and the right at 270, opposite each other on the same orbit.
        /// </summary>
        private void createRotateAction(EQState state, app.gamemodel.action.Action collider, bool reverse)
        {
            int z0 = reverse ? 1 : 0;
            int z1 = 1 - z0;
            var combo = reverse ? seqAttackLRCombo : seqAttackRLCombo;
            createState((int)state)
                .add(new app.gamemodel.action.Conditional(isAwaken, combo))
                .add(collider)
                .add(new app.gamemodel.action.RequestCommonSE(3, 2) { loopTimer = 20, always = true })
                .add(new queen.action.Rotate(RotatePath[z0], p1:RotatePath[z1], 90f.radian(), ShurikenL, reverse))
                .add(new queen.action.Rotate(RotatePath[z0], p1:RotatePath[z1], 270f.radian(), ShurikenR, reverse))
                .addThinkFinishedEvent(gotoWait);
        }

        /// <summary>
        /// Takes a delayed-explosion bullet from the pool and places it; when the pool returns
        /// null, nothing is spawned.
        /// </summary>
        public void createExplosion(Vector3 pos)
        {
            var bullet = explosionPool.request<bullet.BulletDelayExplosion>(GameManager.temp);
            if (bullet != null)
            {
                bullet.position = pos;
                bullet.owner = this;
                bullet.level = this.level;
            }
        }


        /// <summary>
        /// Raises the aura and sound, waits 60 steps, moves each shuriken to its path start and
        /// fires homing bullets along the path. When awakened, it also adds head bullets, counted
        /// from the length of the left path.
        /// </summary>
        void createHomingBulletAction(EQState state, Vector3[] pathR, Vector3[] pathL)
        {
            var seqHomingBullet = new app.gamemodel.action.Sequence()
                //オーラ
                .add(new app.gamemodel.action.RequestEffect(1, false))
                .add(new app.gamemodel.action.RequestEffect(2, false), true)
                .add(new app.gamemodel.action.RequestCommonSE(3, 7), true)
                .add(new app.gamemodel.action.Timer(60f), true)

                .add(new queen.action.MoveSinglePath(pathL[0], ShurikenL, lerpSpeed: 120f), true)
                .add(new queen.action.MoveSinglePath(pathR[0], ShurikenR, lerpSpeed: 120f), true)
                .add(new queen.action.CreateHomingBullet(pathL, ShurikenL))
                .add(new queen.action.CreateHomingBullet(pathR, ShurikenR), true)
                .add(new app.gamemodel.action.Conditional(isAwaken, new queen.action.CreateHomingBulletHead(pathL.Length)), true);

            createState((int)state)
                .add(seqHomingBullet)
                .addThinkFinishedEvent(gotoWait)
                ;
        }

        /// <summary>
        /// lerpSpeed sets both the last move and the bullet delay: with the default 240, bullets
        /// start 120 steps in, and with 320 (StraightC) they start 200 steps in. The right shuriken
        /// gets the negated offset speed, so the two patterns turn in opposite directions.
        /// </summary>
        void createStraightBulletAction(EQState state, Vector3[] pathR, Vector3[] pathL, float timing = 20f, float offsetSpeed = 0, float lerpSpeed = 240f)
        {
            var seqBeamL_2 = new app.gamemodel.action.Sequence()
                .add(new app.gamemodel.action.Timer(lerpSpeed - 120.0f))
                .add(new queen.action.CreateBullet(ShurikenL, timing, offsetSpeed), true)
                .add(new queen.action.CreateBullet(ShurikenR, timing, offsetSpeed: -offsetSpeed), true)
                .add(app.gamemodel.action.Empty.EmptyI)
                ;
            // After the aura and a 60-step wait, the shurikens glide from path element 0 to
            // element 1 at lerpSpeed while seqBeamL_2 makes them fire.
            var seqBeamL = new app.gamemodel.action.Sequence()
                .add(new app.gamemodel.action.RequestEffect(1))
                .add(new app.gamemodel.action.RequestEffect(2), true)
                .add(new app.gamemodel.action.RequestCommonSE(3, 7), true)
                .add(new queen.action.MoveSinglePath(pathL[0], ShurikenL, lerpSpeed: 120f), true)
                .add(new queen.action.MoveSinglePath(pathR[0], ShurikenR, lerpSpeed: 120f), true)
                .add(new app.gamemodel.action.Timer(60))
                .add(seqBeamL_2)
                .add(new queen.action.MoveSinglePath(pathL[1], ShurikenL, lerpSpeed: lerpSpeed), true)
                .add(new queen.action.MoveSinglePath(pathR[1], ShurikenR, lerpSpeed: lerpSpeed), true);

            createState((int)state)
                .add(new app.gamemodel.action.Conditional(isAwaken, seqBeamCombo))
                .add(seqBeamL)
                .addThinkFinishedEvent(gotoWait);
        }


        /// <summary>
        /// An awaiter for the intro that raises cameraLerpRate by 0.02 per step and returns true
        /// once it reaches 1; with deltaTime 1 that takes 50 steps.
        /// </summary>
        bool setCameraOffset()
        {
            bool result = false;
            cameraLerpRate += 0.02f * deltaTime;
            if (cameraLerpRate >= 1.0f)
            {
                result = true;
                cameraLerpRate = 1.0f;
            }

            // The offset stays at 32 with rate 0 and rises by block(2) scaled by easeSin of the
            // rate.
            GameManager.gameCamera.targetOffset = new Vector3(0, 32 + Extentions.block(2) * Math.easeSin(cameraLerpRate), 0);

            return result;
        }

        /// <summary>
        /// Runs the same curve back down at half the speed, 0.01 per step, or 100 steps from 1 to
        /// 0, and clamps the rate at 0.
        /// </summary>
        bool resetCameraOffset()
        {
            bool result = false;
            cameraLerpRate -= 0.01f * deltaTime;
            if (cameraLerpRate <= 0.0f)
            {
                result = true;
                cameraLerpRate = 0f;
            }

            GameManager.gameCamera.targetOffset = new Vector3(0, 32 + Extentions.block(2) * Math.easeSin(cameraLerpRate), 0);

            return result;
        }

        /// <summary>
        /// Fades both shuriken lights back to their own lightingColor over 30; the intro and the
        /// DelayExplosion finalizer use this.
        /// </summary>
        void resetShurikenColor()
        {
            ShurikenL.Lighting.DOColor(ShurikenL.lightingColor, 30f);
            ShurikenR.Lighting.DOColor(ShurikenR.lightingColor, 30f);
        }
        /// <summary>
        /// Shared by setCameraOffset and resetCameraOffset, so the intro must raise it before it is
        /// lowered.
        /// </summary>
        float cameraLerpRate = 0f;
        /// <summary>
        /// createBulletCore spreads this many bullets evenly around a full circle.
        /// </summary>
        const int DIV_BULLET = 6;
        [SerializeField]
        Tilemap TargetTile = default;
        [SerializeField]
        CustomTile WallTile0 = default;
        [SerializeField]
        CustomTile WallTile1 = default;
        [SerializeField]
        GameObject UpperMap = default;
        [SerializeField]
        bullet.BulletLayline Layline = default;

        /// <summary>
        /// Seals the arena during the intro. It hides the upper map, clamps the pet at y = -140,
        /// and rewrites a block of 4 columns (x -2 to 1) by 15 rows (y -6 to -20).
        /// </summary>
        void setupTile()
        {
            UpperMap.SetActive(false);
            if (GameManager.Instance.petI != null)
            {
                var petPos = GameManager.Instance.petI.transform.position;
                // Any pet at or below -140 is warped to exactly -140; for example a pet at y =
                // -150 moves up to -140.
                if (petPos.y <= -140f)
                {
                    petPos.y = -140f;
                    GameManager.Instance.petI.warp(petPos);
                }
            }
            Vector3Int pos = Vector3Int.zero;
            for (int x = -2; x <= 1; ++x)
            {
                for (int y = -6; y >= -20; --y)
                {
                    pos.x = x;
                    pos.y = y;
                    CustomTile targetTile = null;

                    // Rows -6, -7 and -8 get WallTile0, row -9 gets WallTile1, and rows -10 to -20
                    // get a null tile, which clears them.
                    if (y > -9)
                    {
                        targetTile = WallTile0;
                    } else if( y > -10)
                    {
                        targetTile = WallTile1;
                    }
                    TargetTile.SetTile(pos, targetTile);
                    // Every cell in the block, cleared ones included, gets the grid collider type.
                    TargetTile.SetColliderType(pos, Tile.ColliderType.Grid);
                }
            }
        }

        /// <summary>
        /// The intro waits on this until the player is at y -32 or higher and in locomotion.
        /// </summary>
        bool checkStart()
        {
            if (GameManager.player.position.y >= -32f && GameManager.player.isLocomotion)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The return point for almost every state: it resets a tinted filter, removes any beam
        /// still showing, picks the think level and delay from HP and difficulty, and enters Wait
        /// or Idle.
        /// </summary>
        void gotoWait()
        {

            var controller = GameManager.gameCamera.GetComponent<Filter>();
            if(controller.targetColor != 0)
            {
                controller.changeColor(10, 60f);
            }
            eraseBeam();

            // For example, 650 of 1000 HP gives a rate of 0.65, which is at or below 0.7 but above
            // 0.4, so the level is 1.
            float hpRate = (float)hp / maxHP;
            int nextLevel = 0;
            if (hpRate <= 0.4f)
            {
                nextLevel = 2;
            }
            else if(hpRate <= 0.7f)
            {
                nextLevel = 1;
            }

            // Hard and VeryHard override the HP rule, so the level is always 2 there from the
            // first call.
            if(Singleton<SystemManager>.Instance.setting.difficulty == GameDef.Difficulty.Hard
                || Singleton<SystemManager>.Instance.setting.difficulty == GameDef.Difficulty.VeryHard)
            {
                nextLevel = 2;
            }

            // Levels 2, 1 and 0 give think delays of 0, 30 and 60, so a lower HP means the next
            // attack comes sooner.
            if (nextLevel == 2)
            {
                thinkTable.setThinkTimer(0);
            }
            else if(nextLevel == 1)
            {
                thinkTable.setThinkTimer(30); 
            }
            else
            {
                thinkTable.setThinkTimer(60);
            }
            // Writing this level is what isAwaken reads, so a first write of 1 or more triggers
            // the awakening watcher from Awake.
            thinkTable.level = nextLevel;

            if (this.isAwaken())
            {
                this.setState(EQState.Wait);
            }
            else
            {
                this.setState(EQState.Idle);
            }
        }

        /// <summary>
        /// Called when Wait or Idle finishes: it counts down the think timer and lets the think
        /// table pick a state only once the timer allows it.
        /// </summary>
        void think()
        {
            thinkTable.updateThinkTimer(deltaTime);
            if(thinkTable.isThinkable)
            {
                thinkTable.execute();
            }
        }
        
        void activateLayline()
        {
            activateLaylineCore(true);
        }
        /// <summary>
        /// Called every update by the Homing state, so both shurikens keep the accel flag on while
        /// it runs.
        /// </summary>
        public void accel()
        {
            ShurikenL.isAccel = true;
            ShurikenR.isAccel = true;
        }

        /// <summary>
        /// Ends the lightning line through its own finish, while activateLayline only turns on its
        /// GameObject.
        /// </summary>
        void deactivateLayline()
        {
            Layline.finish();
        }

        void activateLaylineCore(bool flag)
        {
            Layline.gameObject.SetActive(flag);
        }
        

        private think.Manager thinkTable { get; set; }
        /// <summary>
        /// Builds three weighted tables for levels 0, 1 and 2, which match the thinkTable.level
        /// values set in gotoWait.
        /// </summary>
        void setupThink()
        {
            thinkTable = new think.Manager(this);
            var stateListSmall = new think.State((int)EQState.Beam).count(7, 5);
            var stateListAttackHomingBulletA = new think.State((int)EQState.AttackHomingBulletA).count(0, 3);
            var stateListAttackHomingBulletB = new think.State((int)EQState.AttackHomingBulletB).count(0, 3);
            var stateListBarrier = new think.State((int)EQState.Barrier).count(1, 3);
            var stateListElectricA = new think.State((int)EQState.ElectricA).count(3, 3);
            var stateListElectricB = new think.State((int)EQState.ElectricB).count(3, 3);
            var stateListElectricC = new think.State((int)EQState.ElectricC).count(3, 3);
            var stateListElectricD = new think.State((int)EQState.ElectricD).count(3, 3);
            var stateListElectricE = new think.State((int)EQState.ElectricE).count(3, 3);
            var stateListRotateA = new think.State((int)EQState.RotateA).count(4, 3);
            var stateListRotateB = new think.State((int)EQState.RotateB).count(4, 3);
            var stateListHoming = new think.State((int)EQState.Homing).count(4, 3);
            var stateListDelayExplosion = new think.State((int)EQState.DelayExplosion).count(5, 5);
            var stateListStraightA = new think.State((int)EQState.StraightA).count(6, 3);
            var stateListStraightB = new think.State((int)EQState.StraightB).count(6, 3);
            var stateListStraightC = new think.State((int)EQState.StraightC).count(6, 3);
            // Level 0 lists seven entries of equal weight 10, none of which need the awakened
            // forms.
            var levelA = new think.Random()
                .level<think.Random>(0)
                .add(stateListAttackHomingBulletA, 10)
                .add(stateListAttackHomingBulletB, 10)
                .add(stateListElectricA, 10)
                .add(stateListElectricC, 10)
                .add(stateListRotateA, 10)
                .add(stateListRotateB, 10)
                .add(stateListStraightA, 10)
                ;
            var levelB = new think.Random()
                .level<think.Random>(1)
                .add(stateListAttackHomingBulletA, 10)
                .add(stateListAttackHomingBulletB, 10)
                .add(stateListElectricB, 10)
                .add(stateListElectricD, 10)
                .add(stateListElectricE, 10)
                .add(stateListRotateA, 10)
                .add(stateListRotateB, 10)
                .add(stateListHoming, 10)
                .add(stateListStraightB, 10)
                .add(stateListStraightC, 10)
                ;
            // Weights here sum to 140, so DelayExplosion and Homing each carry three times the
            // weight of any other entry.
            var levelC = new think.Random()
                .level<think.Random>(2)
                .add(stateListSmall, 10)
                .add(stateListAttackHomingBulletA, 10)
                .add(stateListAttackHomingBulletB, 10)
                .add(stateListElectricB, 10)
                .add(stateListRotateA, 10)
                .add(stateListRotateB, 10)
                .add(stateListDelayExplosion, 30)
                .add(stateListHoming, 30)
                .add(stateListStraightB, 10)
                .add(stateListStraightC, 10)
                ;
            // The three tables are chained in level order 0, 1 and 2.
            thinkTable.add(levelA).next(levelB).next(levelC);
        }

        /// <summary>
        /// The pre-fight look: the queen, the shurikens and the linked sprites are near-black, and
        /// both lights are the default transparent colour.
        /// </summary>
        void setupSpritesColor()
        {
            cachedSprite.color = darkGrey;
            Lighting.color = default;
            ShurikenL.ChildSprite.color = darkGrey;
            ShurikenR.ChildSprite.color = darkGrey;
            ShurikenL.Lighting.color = default;
            ShurikenR.Lighting.color = default;
            foreach (var sp in LinkedSprites)
            {
                sp.color = darkGrey;
            }
        }

        /// <summary>
        /// The body fade ends invincibility when it completes, so the queen takes damage only about
        /// 60 steps after awakening.
        /// </summary>
        void resetColors()
        {
            cachedSprite.DOColor(Color.white, 60f).OnComplete(() => { isInvinsible = false; } );
            foreach (var sp in LinkedSprites)
            {
                sp.DOColor(Color.white, 60f);
            }
        }
        /// <summary>
        /// Stops beams and afterimages, enters the Die state, fades every sprite and light to
        /// transparent over 120, kills both shurikens and empties the bullet pools before it grants
        /// the achievements.
        /// </summary>
        protected override void onDie(GameModel owner)
        {
            base.onDie(owner);
            eraseBeam();
            ShurikenL.GetComponent<AfterImagerController>().stop();
            ShurikenR.GetComponent<AfterImagerController>().stop();
            setState(EQState.Die);
            cachedSprite.DOColor(default, 120f);
            ShurikenL.ChildSprite.DOColor(default, 120f);
            ShurikenR.ChildSprite.DOColor(default, 120f);
            ShurikenL.Lighting.DOColor(default, 120f);
            ShurikenR.Lighting.DOColor(default, 120f);
            Lighting.DOColor(default, 120f);
            ShurikenL.kill();
            ShurikenR.kill();
            foreach (var r in LinkedSprites)
            {
                r.DOColor(default, 120f);
            }
            Singleton<BgmManager>.Instance?.stopBGM();
            straightPool.disposeAll();
            // Only the explosion pool is disposed with true.
            explosionPool.disposeAll(true);
            homingPool.disposeAll();
            requestEffect(4);
            // Repeats a sound every 300 ms; the Die state disposes it after its 180-step hold, and
            // AddTo ends it if the object is destroyed first.
            seCall = Observable.Interval(System.TimeSpan.FromMilliseconds(300)).Subscribe((x) =>
            {
                Singleton<SEManager>.Instance.RequestSE(3, 10);
            }).AddTo(gameObject);
            Singleton<SystemManager>.Instance.achievement.setAchievement(Achievement.Flag.CastleBoss);
            if (Singleton<SystemManager>.Instance.setting.difficulty == GameDef.Difficulty.VeryHard)
            {
                Singleton<SystemManager>.Instance.achievement.setAchievement(Achievement.Flag.Ultimate);
            }
        }

        System.IDisposable seCall { get; set; }

        /// <summary>
        /// Adds the immunity statuses before base.Update runs, on every frame while isInvinsible is
        /// true.
        /// </summary>
        protected override void Update()
        {
            if (isInvinsible)
            {
                addTempStatus(CharacterTempStatus.NoDamage);
                addTempStatus(CharacterTempStatus.NoBadStatus);
            }
            base.Update();
        }

        void startDamage()
        {
            ShurikenL.isDamaged = true;
            ShurikenR.isDamaged = true;
        }

        /// <summary>
        /// Finishes the Damage state: it clears the shurikens' damaged flags, replays effect 3 when
        /// awakened and returns through gotoWait.
        /// </summary>
        void resetDamage()
        {
            ShurikenL.isDamaged = false;
            ShurikenR.isDamaged = false;
            if(isAwaken())
            {
                requestEffect(3);
            }
            gotoWait();
        }

        /// <summary>
        /// Starts a beam sprite on each shuriken, turned by -90 degrees and placed at that
        /// shuriken's current position.
        /// </summary>
        void requestShurikenBeam()
        {
            ShurikenL.requestSpriteAnimationWithScale(0, -90f.radian(), 0f, 0, 1f);
            ShurikenR.requestSpriteAnimationWithScale(0, -90f.radian(), 0f, 0, 1f);
            ShurikenL.setSpriteAnimationPosition(0, ShurikenL.position);
            ShurikenR.setSpriteAnimationPosition(0, ShurikenR.position);
        }
        /// <summary>
        /// Fires one pooled homing bullet from 32 units below the head, aimed at the player's
        /// current position.
        /// </summary>
        public void createSingleBullet()
        {
            Vector3 pos = Head.transform.position;
            pos.y -= 32f;

            var dir = (playerPosition - pos).radZ();
            requestHomingBullet(pos, dir);
        }

        /// <summary>
        /// Sets rotation and movement direction to the same angle; nothing is spawned when the pool
        /// returns null.
        /// </summary>
        public void requestHomingBullet(Vector3 pos, float dir)
        {
            var bullet = homingPool.request<bullet.BulletStraight>(GameManager.temp);
            if (bullet != null)
            {
                bullet.position = pos;
                bullet.rotationZ = bullet.moveDirection = dir;
                bullet.owner = this;
                bullet.level = this.level;
            }
        }

        /// <summary>
        /// Fires DIV_BULLET pooled bullets in a ring from pos at equal steps of 2π/6 (60 degrees),
        /// all turned by offset; with offset 0 the angles are 0, 60, 120, 180, 240 and 300 degrees.
        /// </summary>
        public void createBulletCore(float offset, Vector3 pos)
        {

            float div = Mathf.PI * 2 / DIV_BULLET;
            for (int j = 0; j < DIV_BULLET; ++j)
            {
                var bullet = straightPool.request<bullet.BulletStraight>(GameManager.temp);
                bullet.rotationZ = bullet.moveDirection = div * j + offset;
                bullet.transform.position = pos;
                bullet.level = this.level;
            }
        }

        public void gameClear()
        {
            this.finishBossDie();
        }
        
        /// <summary>
        /// Stops sprite animation slot 0 on the queen and on both shurikens, which is the slot
        /// every beam here uses.
        /// </summary>
        void eraseBeam()
        {
            this.autoStopSpriteAnimation(0);
            ShurikenL.autoStopSpriteAnimation(0);
            ShurikenR.autoStopSpriteAnimation(0);
        }

        /// <summary>
        /// Left empty so that the base class does no thinking; attack choice runs only through
        /// think when Wait or Idle finish.
        /// </summary>
        protected override void updateThink()
        {
        }
    }
}
