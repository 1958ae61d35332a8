/*
 * Runs a boss enemy as a state machine. Awake builds one state for each DRState value out of
 * chained actions (animations, sound and effect requests, timers, moves and attacks). Each state's
 * think-finished callback chooses what runs next, either a follow-up state or the Wait state. Wait
 * runs think(), which ticks thinkTable and, when it allows, picks an attack start state from one
 * of three level tables. Update repositions the neck segments every frame by blending two computed
 * layouts, with homingMode and lerpTimer set by setHeadPriority deciding the blend. Disappear
 * hands control to the Side object and deactivates this one.
 */
using System.Collections.Generic;
using UnityEngine;
using app.manager;
using app.bullet;
using app.gamemodel;
using app.gamemodel.action;
using app.think;
using app.dragon.action;
using State = app.think.State;
using Random = app.think.Random;
using Sequence = app.gamemodel.action.Sequence;
using app.character.action;
using app.character;
using DG.Tweening;

namespace app {
public class EnemyDragon : Enemy {
    /// <summary>
    /// Y position that the Appear sequence's final tween moves the body back to.
    /// </summary>
    public const float DefaultHeight = 70f;

    private float ftime { get; set; } = 30f;
    
    /// <summary>
    /// State IDs, cast to int for createStateList and createState. Most attacks come as a Start
    /// state that winds up (sound, timer or move) and then calls setState on its paired attack
    /// state.
    /// </summary>
    private enum DRState {
        //--------------------------------
        // ドラゴン基本ステート
        //--------------------------------
        Wait,
        Damage,
        Die,
        Appear,
        Disappear,

        //--------------------------------
        // ファイア攻撃（ホーミング）
        //--------------------------------
        AttackBiteHomingStart,
        AttackBiteHoming,

        //--------------------------------
        // メテオ攻撃（Easy左）
        //--------------------------------
        AttackMeteorStartEasyLR,
        AttackMeteorEasyLR,

        //--------------------------------
        // メテオ攻撃（Easy右）
        //--------------------------------
        AttackMeteorStartEasyRL,
        AttackMeteorEasyRL,

        //--------------------------------
        // メテオ攻撃（Hard左）
        //--------------------------------
        AttackMeteorStartHardLR,
        AttackMeteorHardLR,

        //--------------------------------
        // メテオ攻撃（Hard右）
        //--------------------------------
        AttackMeteorStartHardRL,
        AttackMeteorHardRL,

        //--------------------------------
        // ファイア攻撃（左からはく）
        //--------------------------------
        AttackFlameLStart,
        AttackFlameL,

        //--------------------------------
        // ファイア攻撃（右からはく）
        //--------------------------------
        AttackFlameRStart,
        AttackFlameR,

        //--------------------------------
        // ファイア攻撃（中心から拡散）
        //--------------------------------
        AttackFlameHomingStart,
        AttackFlameHoming,
        AttackFlameC,

        //--------------------------------
        // 手の攻撃
        //--------------------------------
        AttackHandLR,
        AttackHandRL,
        AttackHandFinish,

        //--------------------------------
        // 噛みつきコンボ
        //--------------------------------
        BiteComboHoming00,
        Bite00,
        BiteComboHoming01,
        Bite01,
        BiteComboHoming02,
        Bite02,
        RoarEnd,

        //--------------------------------
        // ドラゴンボール攻撃
        //--------------------------------
        DragonBallEasyA,
        DragonBallEasyB,
        DragonBallEasyC,
        DragonBallHardA,
        DragonBallHardB,
        
        //--------------------------------
        // 大メテオ攻撃（左、中、右）
        //--------------------------------
        AttackMeteorLargeLStart,
        AttackMeteorLargeL,
        AttackMeteorLargeCStart,
        AttackMeteorLargeC,
        AttackMeteorLargeRStart,
        AttackMeteorLargeR
    }

    /// <summary>
    /// Neck segment transforms whose positions updateNeck overwrites each frame. setHeadPriority
    /// and the Die sequence index [0] to [2] of these lists, so each needs at least three entries.
    /// velocitiesA and velocitiesB hold six, so the two lists together must not exceed six.
    /// </summary>
    [SerializeField] public List<Transform> NeckFront = new List<Transform>();
    [SerializeField] public List<Transform> NeckBack = new List<Transform>();
    /// <summary>
    /// Anchor points for calcVelocityA. The front segments rise from FrontBase toward the head, and
    /// the back segments run from BackBase toward FrontBase.
    /// </summary>
    [SerializeField] public Vector3 FrontBase = Vector3.zero;
    [SerializeField] public Vector3 BackBase = Vector3.zero;
    [SerializeField] Bullet FlameBullet;
    [SerializeField] Bullet FlameBullet2;
    [SerializeField] Bullet MeteorBullet;
    [SerializeField] Bullet MeteorSmallBullet;
    /// <summary>
    /// End points of the flame sweep. createFlameAction swaps them by direction, and
    /// createDragonBall uses them as drop positions.
    /// </summary>
    [SerializeField] Vector3 FlameStartR = Vector3.zero;
    [SerializeField] Vector3 FlameStartL = Vector3.zero;
    [SerializeField] Vector3 Center = Vector3.zero;
    [SerializeField] Vector3 DamageCenter = Vector3.zero;
    [SerializeField] Vector3 MeteorL = Vector3.zero;
    [SerializeField] Vector3 MeteorC = Vector3.zero;
    [SerializeField] Vector3 MeteorR = Vector3.zero;
    [SerializeField] public EnemyDragonHeadSide Side;
    [SerializeField] Animator TargetAnimator;
    [SerializeField] SpriteRenderer HeadSprite;
    public Vector3 velocity;
    [SerializeField] EnemyDragonHand HandL;
    [SerializeField] EnemyDragonHand HandR;
    /// <summary>
    /// Bullet pools built in Awake under GameManager.Instance.tempParent. flamePool2 supplies the
    /// split bullets spawned by explode.
    /// </summary>
    public ObjectPool flamePool { get; private set; } = null;
    public ObjectPool flamePool2 { get; private set; } = null;
    public ObjectPool meteorPool { get; private set; } = null;
    public ObjectPool meteorSmallPool { get; private set; } = null;
    [SerializeField] Sprite HeadA;
    [SerializeField] Sprite HeadB;
    [SerializeField] Sprite HeadC;
    [SerializeField] Sprite RoarFront;
    [SerializeField] Sprite RoarSide;
    [SerializeField] JointShakeController JointShake;
    [SerializeField] GameObject DieEffect;

    private float timer { get; set; } = 0f;
    /// <summary>
    /// Animator state hashes. Unqualified RoarEnd in this class is this int hash, while
    /// DRState.RoarEnd is the state ID.
    /// </summary>
    private static readonly int None = Animator.StringToHash("None");
    private static readonly int RoarStart = Animator.StringToHash("RoarStart");
    private static readonly int RoarEnd = Animator.StringToHash("RoarEnd");
    private static readonly int Bite = Animator.StringToHash("Bite");

    /// <summary>
    /// Computed neck positions, not velocities. Front segments fill indices 0 to NeckFront.Count-1
    /// and back segments follow them, matching the order updateNeck walks the lists.
    /// </summary>
    private Vector3[] velocitiesA = new Vector3[6];
    private Vector3[] velocitiesB = new Vector3[6];
    /// <summary>
    /// An active object here makes the large meteor entries in setupThink ineligible, and onDie
    /// disposes it if it is still active.
    /// </summary>
    public GameObject meteorCreated { get; set; } = null;

    /// <summary>
    /// With hide true, the head and the three front neck renderers move to the Default sorting
    /// layer, the head goes to order -1, and the neck switches to Linear mode. With hide false, the
    /// Character layer and Default mode come back. Both branches reset lerpTimer to 20, so
    /// updateNeck eases from the old layout to the new one over 20 time units instead of snapping.
    /// </summary>
    void setHeadPriority(bool hide) {
        if (hide) {
            int layerId = SortingLayer.NameToID("Default");
            HeadSprite.sortingLayerID = layerId;
            HeadSprite.sortingOrder = -1;
            NeckFront[0].GetComponent<SpriteRenderer>().sortingLayerID = layerId;
            NeckFront[1].GetComponent<SpriteRenderer>().sortingLayerID = layerId;
            NeckFront[2].GetComponent<SpriteRenderer>().sortingLayerID = layerId;
            homingMode = HomingMode.Linear;
        } else {
            int layerId = SortingLayer.NameToID("Character");
            HeadSprite.sortingOrder = 0;
            HeadSprite.sortingLayerID = layerId;
            NeckFront[0].GetComponent<SpriteRenderer>().sortingLayerID = layerId;
            NeckFront[1].GetComponent<SpriteRenderer>().sortingLayerID = layerId;
            NeckFront[2].GetComponent<SpriteRenderer>().sortingLayerID = layerId;
            homingMode = HomingMode.Default;
        }
        lerpTimer = 20f;
    }

    /// <summary>
    /// Pools are created before the states, and setupThink runs last, because the Wait and bite
    /// states call think(), which reads thinkTable. Update also calls thinkTable.update each frame.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        // The boss level is copied onto every split bullet in explode.
        level = SystemManager.Instance.bossLevel;
        isNoTerrainHit = true;
        autoDieDisabled = true;

        flamePool = new ObjectPool(FlameBullet, GameManager.Instance.tempParent);
        meteorPool = new ObjectPool(MeteorBullet, GameManager.Instance.tempParent);
        meteorSmallPool = new ObjectPool(MeteorSmallBullet, GameManager.Instance.tempParent);
        flamePool2 = new ObjectPool(FlameBullet2, GameManager.Instance.tempParent);

        // Must run before any createState call, since the states below are registered into this
        // list by their int IDs.
        this.createStateList<DRState>(-1);

        // Endless keeps Wait from finishing on its own. It only leaves when think() executes a
        // think entry, which switches state.
        createState((int)DRState.Wait)	// 待機
            .addSetupEvent(setupWait)
            .add(new PlayAnimation(AnimationHashes.Wait){ targetAnimator=TargetAnimator})
            .add(new app.dragon.action.Wait())
            .add(new Endless())
            .addThinkEvent(()=>think());

        // Damage pulls both hands back, moves to DamageCenter over 30, and holds for 120 before
        // returning to Wait through gotoWait.
        createState((int)DRState.Damage)
            .add(new PlayAnimation(AnimationHashes.Damage){ targetAnimator=TargetAnimator})
            .add(finishHandLR)
            .add(new SetPosition(DamageCenter, 30f))
            .add(new Timer(120f))
            .addThinkFinishedEvent(()=>gotoWait());

        // Death sequence: roar animation and sound, then a Die action on the head and on every
        // neck renderer. Front renderers go from index 2 down to 0, then back renderers do the
        // same, so the break-up travels from the head toward the base.
        Sequence stifleSE = new Sequence();
        stifleSE
            .add(new PlayAnimation(RoarStart) { targetAnimator = TargetAnimator }, false)
            .add(new RequestSE((int)EnemySEType.DragonBoss, 5), true)
            .add(new Die(HeadSprite, DieEffect), false)
            .add(new Die(NeckFront[2].GetComponent<SpriteRenderer>(), DieEffect), false)
            .add(new Die(NeckFront[1].GetComponent<SpriteRenderer>(), DieEffect), false)
            .add(new Die(NeckFront[0].GetComponent<SpriteRenderer>(), DieEffect), false)
            .add(new Die(NeckBack[2].GetComponent<SpriteRenderer>(), DieEffect), false)
            .add(new Die(NeckBack[1].GetComponent<SpriteRenderer>(), DieEffect), false)
            .add(new Die(NeckBack[0].GetComponent<SpriteRenderer>(), DieEffect), false);

        // Plays the second death sound 60 time units in, running alongside stifleSE inside the Die
        // state.
        Sequence loudSE = new Sequence();
        loudSE
            .add(new Timer(60f), false)
            .add(new RequestSE((int)EnemySEType.DragonBoss, 6, 20f), false);

        // finishBossDie is called only after hands, stifleSE and loudSE have finished.
        createState((int)DRState.Die)
            .add(finishHandLR)
            .add(stifleSE)
            .add(loudSE)
            .addThinkFinishedEvent(()=>finishBossDie());
        var clearStart = transform.DOMoveY(100f, 120f);
        var clearEnd = transform.DOMoveY(DefaultHeight, 40f);

        // Rises to Y 100 over 120 with NoDamage and PressOff applied, brings the head back in
        // front with setHeadPriority(false), then descends to DefaultHeight over 40.
        Sequence clearHide = new Sequence()
            .add(new TweenAction(clearStart), false)
            .add(new AddTempStatus(CharacterTempStatus.NoDamage), true)
            .add(new AddTempStatus(CharacterTempStatus.PressOff), true)
            .add(new EventTrigger(()=>setHeadPriority(false)), false)
            .add(new TweenAction(clearEnd), false);
        // Entered from setup(), which first places the body at (0,-50,0).
        createState((int)DRState.Appear)
            .addSetupEvent(resetHeadSprite)
            .add(clearHide)
            .add(new RequestSE((int)EnemySEType.DragonBoss, 0))
            .addThinkFinishedEvent(()=>gotoWait());

        var clearStart_2 = transform.DOMoveX(20f, 20f);
        var cleanStart_3 = transform.DOMoveY(100f, 40f);
        var clearEnd_2 = transform.DOMoveY(-80f, 120f);
        // Slides to X 20, rises to Y 100, sends the head behind with setHeadPriority(true),
        // applies PressOff and NoDamage, then sinks to Y -80.
        Sequence clearHide_2 = new Sequence()
            .add(new TweenAction(clearStart_2), false)
            .add(new TweenAction(cleanStart_3), false)
            .add(new EventTrigger(()=>setHeadPriority(true)), false)
            .add(new AddTempStatus(CharacterTempStatus.PressOff), false)
            .add(new AddTempStatus(CharacterTempStatus.NoDamage), true)
            .add(new TweenAction(clearEnd_2), true);
        // Ends in setupSide, which activates Side and deactivates this object, so no later state
        // of this object runs after it.
        createState((int)DRState.Disappear)
            .addSetupEvent(resetHeadSprite)
            .add(clearHide_2)
            .add(new RequestSE((int)EnemySEType.DragonBoss, 0))
            .addThinkFinishedEvent(()=>setupSide());

        createState((int)DRState.RoarEnd)
            .add(new PlayAnimation(RoarEnd){ targetAnimator=TargetAnimator})
            .addThinkFinishedEvent(()=>gotoWait());

        // Single bite: home on the player for 120, then bite. Because its next state is Wait,
        // createBite treats it as the last bite and calls think() directly.
        createHomingAction(DRState.AttackBiteHomingStart, DRState.AttackBiteHoming, 120f);
        createBite(DRState.AttackBiteHoming, DRState.Wait);

        // Three-bite combo. The first homing lasts 120 and the later ones 70, so the follow-up
        // bites come faster. Each bite chains to the next homing state until Bite02, which ends
        // the combo.
        createHomingAction(DRState.BiteComboHoming00, DRState.Bite00, 120f);
        createBite(DRState.Bite00, DRState.BiteComboHoming01);
        createHomingAction(DRState.BiteComboHoming01, DRState.Bite01, 70f);
        createBite(DRState.Bite01, DRState.BiteComboHoming02);
        createHomingAction(DRState.BiteComboHoming02, DRState.Bite02, 70f);
        createBite(DRState.Bite02, DRState.Wait);

        // Wind-up of 60 while homing, then AttackFlameHoming breathes fire while still homing for
        // 180 and ends through RoarEnd.
        createState((int)DRState.AttackFlameHomingStart)
            .addSetupEvent(resetHeadSprite)
            .add(new RequestEffect((int)EnemyEffectType.Allocate, true))
            .add(new RequestSE((int)EnemySEType.DragonBoss, 0))
            .add(new Homing())
            .wait(60f)
            .addThinkFinishedEvent(()=>{ setState(DRState.AttackFlameHoming); });

        createState((int)DRState.AttackFlameHoming)
            .add(new PlayAnimation(RoarStart){ targetAnimator=TargetAnimator})
            .add(new RequestSE((int)EnemySEType.DragonBoss, 2))
            .add(new AttackFlame())
            .add(new Homing())
            .wait(180f)
            .addThinkFinishedEvent(()=>{ setState(DRState.RoarEnd); });

        // Fire from the center between the two hand states, with noIdle set on AttackFlame. After
        // 120 it goes to AttackHandFinish to withdraw the hands.
        var hndLRact = createState((int)DRState.AttackFlameC)
            .add(new PlayAnimation(RoarStart){ targetAnimator=TargetAnimator})
            .add(new RequestSE((int)EnemySEType.DragonBoss, 2));
        hndLRact.add(new AttackFlame() { noIdle=true})
            .add(new Timer(120f))
            .addThinkFinishedEvent(()=>{ setState(DRState.AttackHandFinish); });

        // activateHand(true) selects HandR, so this sequence brings out the right hand first and
        // the left hand 60 later. AttackHandRL uses it.
        Sequence seqActHandL = new Sequence();
        seqActHandL.add(new SetPosition(Center, 30f), false)
            .add(new EventTrigger(()=>activateHand(true)), false)
            .add(new Timer(60f), false)
            .add(new EventTrigger(()=>{activateHand(false);}), false)
            .add(new Timer(60f), false);
        createState((int)DRState.AttackHandRL)
            .add(seqActHandL)
            .addThinkFinishedEvent(()=>{ setState(DRState.AttackFlameC); });

        // Mirror of seqActHandL: left hand first, right hand 60 later. AttackHandLR uses it.
        Sequence seqActHandR = new Sequence();
        seqActHandR.add(new SetPosition(Center, 30f), false)
            .add(new EventTrigger(()=>activateHand(false)), false)
            .add(new Timer(60f), false)
            .add(new EventTrigger(()=>{activateHand(true);}), false)
            .add(new Timer(60f), false);
        createState((int)DRState.AttackHandLR)
            .addSetupEvent(resetHeadSprite)
            .add(seqActHandR)
            .addThinkFinishedEvent(()=>{ setState(DRState.AttackFlameC); });

        // Withdraws the left hand, then the right hand 60 later, while the RoarEnd animation
        // plays.
        Sequence seqActHandF = new Sequence();
        seqActHandF.add(new SetPosition(Center, 30f), false)
            .add(new EventTrigger(()=>finishHand(false)), false)
            .add(new Timer(60f), false)
            .add(new EventTrigger(()=>{finishHand(true);}), false)
            .add(new Timer(60f), false);
        createState((int)DRState.AttackHandFinish)
            .add(new PlayAnimation(RoarEnd){ targetAnimator=TargetAnimator})
            .add(seqActHandF)
            .addThinkFinishedEvent(()=>gotoWait());

        // The Easy and Hard meteor variants differ only in the first count (12 vs 16) and the
        // duration (30 vs 24). The LR and RL variants differ only in the reverse flag passed to
        // AttackMeteor.
        createAttackMeteorAction(DRState.AttackMeteorStartEasyLR, DRState.AttackMeteorEasyLR, 12, 3, 30f, false);
        createAttackMeteorAction(DRState.AttackMeteorStartEasyRL, DRState.AttackMeteorEasyRL, 12, 3, 30f, true);
        createAttackMeteorAction(DRState.AttackMeteorStartHardLR, DRState.AttackMeteorHardLR, 16, 3, 24f, false);
        createAttackMeteorAction(DRState.AttackMeteorStartHardRL, DRState.AttackMeteorHardRL, 16, 3, 24f, true);

        createFlameAction(DRState.AttackFlameLStart, DRState.AttackFlameL, false);
        createFlameAction(DRState.AttackFlameRStart, DRState.AttackFlameR, true);

        // The Easy variants drop one ball at a single spot. The Hard variants visit three spots in
        // turn in different orders. The Vector3 values are copied into the arrays here, so
        // changing the fields later does not move these states.
        createDragonBall(DRState.DragonBallEasyA, new Vector3[] { FlameStartL });
        createDragonBall(DRState.DragonBallEasyB, new Vector3[] { FlameStartR });
        createDragonBall(DRState.DragonBallEasyC, new Vector3[] { Center });
        createDragonBall(DRState.DragonBallHardA, new Vector3[] { FlameStartL, FlameStartR, Center }); 
        createDragonBall(DRState.DragonBallHardB, new Vector3[] { Center, FlameStartR, FlameStartL });

        createAttackMeteorLargeAction(DRState.AttackMeteorLargeLStart, DRState.AttackMeteorLargeL, MeteorL);
        createAttackMeteorLargeAction(DRState.AttackMeteorLargeCStart, DRState.AttackMeteorLargeC, MeteorC);
        createAttackMeteorLargeAction(DRState.AttackMeteorLargeRStart, DRState.AttackMeteorLargeR, MeteorR);

        setupThink();
    }

    /// <summary>
    /// For each position the sequence moves there over 15, roars, plays a sound, spawns a
    /// DragonBall bullet with offset 48 and plays RoarEnd. A three-entry array therefore repeats
    /// the whole pattern three times before gotoWait.
    /// </summary>
    void createDragonBall(DRState state, Vector3[] positions) {
        Sequence seqDropSlime = new Sequence();
        for (int i = 0; i < positions.Length; i++) {
            seqDropSlime
                .add(new SetPosition(positions[i], 15f), false)
                .add(new PlayAnimation(RoarStart) { targetAnimator = TargetAnimator }, false)
                .add(new RequestSE((int)EnemySEType.DragonBoss, 3), true)
                .add(new CreateBulletOffset((int)EnemyBulletType.DragonBall, 48f), true)
                .add(new PlayAnimation(RoarEnd) { targetAnimator = TargetAnimator }, false);
        }
        createState((int)state)
            .add(seqDropSlime)
            .addThinkFinishedEvent(() => gotoWait());
    }

    /// <summary>
    /// Builds a pair of states: a 120 wind-up with a sound, then the attack with a sound, a camera
    /// shake, the roar animation and AttackMeteor. The attack state ends in RoarEnd.
    /// </summary>
    void createAttackMeteorAction(DRState start, DRState attack, int divX, int divY, float duration, bool reverse) {
        createState((int)start)
            .addSetupEvent(resetHeadSprite)
            .add(new RequestSE((int)EnemySEType.DragonBoss, 0))
            .add(new Timer(120f))
            .addThinkFinishedEvent(()=>{ setState(attack); });

        Sequence seq = new Sequence()
            .add(new AttackMeteor(divX, divY, duration, reverse), false);

        createState((int)attack)
            .add(new RequestSE((int)EnemySEType.DragonBoss, 5))
            .add(new RequestCameraShake(2.5f, 3f))
            .add(new PlayAnimation(RoarStart){ targetAnimator=TargetAnimator})
            .add(seq)
            .addThinkFinishedEvent(()=>{ setState(DRState.RoarEnd); });
    }

    /// <summary>
    /// Same wind-up and attack shape as createAttackMeteorAction, but the attack is a single
    /// AttackMeteorL aimed at pos (MeteorL, MeteorC or MeteorR).
    /// </summary>
    void createAttackMeteorLargeAction(DRState start, DRState attack, Vector3 pos) {
        createState((int)start)
            .addSetupEvent(resetHeadSprite)
            .add(new RequestSE((int)EnemySEType.DragonBoss, 0))
            .add(new Timer(120f))
            .addThinkFinishedEvent(() => { setState(attack); });

        createState((int)attack)
            .add(new RequestSE((int)EnemySEType.DragonBoss, 5))
            .add(new RequestCameraShake(2.5f, 3f))
            .add(new PlayAnimation(RoarStart) { targetAnimator = TargetAnimator })
            .add(new AttackMeteorL(pos))
            .addThinkFinishedEvent(() => { setState(DRState.RoarEnd); });
    }

    /// <summary>
    /// With reverse false the sweep runs from FlameStartL to FlameStartR, and with reverse true
    /// from right to left. The start state first moves to the sweep's start point over 30, then the
    /// attack moves across over 180 while breathing fire.
    /// </summary>
    void createFlameAction(DRState start, DRState attack, bool reverse) {
        var from = reverse ? FlameStartR : FlameStartL;
        var to = reverse ? FlameStartL : FlameStartR;
        createState((int)start)
            .addSetupEvent(resetHeadSprite)
            .add(new RequestEffect((int)EnemyEffectType.Allocate, true))
            .add(new RequestSE((int)EnemySEType.DragonBoss, 0))
            .add(new SetPosition(from, 30f))
            .addThinkFinishedEvent(()=>{ setState(attack); });
        createState((int)attack)
            .add(new PlayAnimation(RoarStart) { targetAnimator = TargetAnimator })
            .add(new RequestSE((int)EnemySEType.DragonBoss, 2))
            .add(new AttackFlame())
            .add(new MovePosition(from, to, 180f))
            .addThinkFinishedEvent(()=>{ setState(DRState.RoarEnd); });
    }

    /// <summary>
    /// The timer parameter shadows the timer property and sets the homing duration.
    /// updateWaitSprite runs on each think tick, so the head keeps facing the player while it
    /// homes.
    /// </summary>
    void createHomingAction(DRState stateID, DRState nextState, float timer) {
        createState((int)stateID)
            .add(new RequestSE((int)EnemySEType.DragonBoss, 0))
            .add(new Homing())
            .add(new Timer(timer))
            .addThinkEvent(()=>updateWaitSprite())
            .addThinkFinishedEvent(()=>{ setState(nextState); });
    }

    /// <summary>
    /// A bite whose next state is Wait is the last of its chain. It also returns to Center over 30
    /// and, when done, calls think() instead of setState.
    /// </summary>
    void createBite(DRState stateID, DRState nextState) {
       bool isLast = nextState == DRState.Wait;

        Sequence seq = new Sequence();
        seq.add(new Attack(-10f, -70f), false);
        if (isLast) {
            seq.add(new SetPosition(Center, 30f), false);
        }

        app.gamemodel.action.State state = createState((int)stateID)
            .add(new RequestSE((int)EnemySEType.DragonBoss, 8))
            .add(new PlayAnimation(Bite){ targetAnimator=TargetAnimator})
            .add(new RequestCameraShake(2.5f, 0.2f))
            .add(seq);
        // RequestCollision(1) is added with always set, after the bite sequence in the same state.
        state.add(new RequestCollision(1){ always=true })
            .addThinkFinishedEvent(()=>{
                if (isLast) {
                    think();
                } else {
                    setState(nextState);
                }
            });
    }

    /// <summary>
    /// Public entry point that forwards hits into the protected onDamageHit, so the joint shake
    /// below applies to them as well.
    /// </summary>
    public void notifyDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID) {
        onDamageHit(data, owner, partsID);
    }

    /// <summary>
    /// Spawns six split bullets from flamePool2 at pos, spaced π/3 apart: i = 0..5 gives 0°, 60°,
    /// 120°, 180°, 240° and 300°. Each bullet's sprite rotation and move direction are set to the
    /// same angle.
    /// </summary>
    public void explode(Vector3 pos) {
        requestSE((int)EnemySEType.DragonBoss, 3);

        const int EXPLODE_NUM = 6;
        for(int i = 0; i < EXPLODE_NUM; i++) {
            var split = flamePool2.request<Bullet>( GameManager.temp );
            split.rotationZ = split.moveDirection = 3.1415926535897931f / 3f * (float)i;
            split.transform.position = pos;
            split.level = this.level;
        }
    }

    /// <summary>
    /// Chooses the roar head sprite by X: beyond ±30 it uses the side sprite, flipped when on the
    /// left, and otherwise the front sprite. The animator is switched off before the sprite is set
    /// by hand.
    /// </summary>
    void updateRoar() {
        cachedAnimator.enabled = false;
        if(position.x < -30f) {
            HeadSprite.sprite = RoarSide;
            HeadSprite.flipX = true;
        } else if(30f < position.x) {
            HeadSprite.sprite = RoarSide;
            HeadSprite.flipX = false;
        } else {
            HeadSprite.sprite = RoarFront;
        }
    }

    /// <summary>
    /// Starts at (0,-50,0), the same point calcVelocityB uses as the neck's lower anchor, before
    /// running Appear.
    /// </summary>
    public void setup() {
        position = new Vector3(0f, -50f, 0f);
        setState(DRState.Appear);
    }

    /// <summary>
    /// The remaining lines still run after this object is deactivated. NoDamage is applied and
    /// pressWork.weight is set to -1 on it.
    /// </summary>
    void setupSide() {
        Side.gameObject.SetActive(true);
        Side.setup();
        gameObject.SetActive(false);

        addTempStatus(CharacterTempStatus.NoDamage);
        pressWork.weight = -1f;
    }

    /// <summary>
    /// true selects HandR and false selects HandL. Each call reactivates the hand's GameObject
    /// before calling its setup.
    /// </summary>
    void activateHand(bool isR) {
        var target = isR ? HandR : HandL;
        target.gameObject.SetActive(true);
        target.setup();
    }

    /// <summary>
    /// Added as an action in the Damage and Die states so that both hands are withdrawn when those
    /// states run.
    /// </summary>
    void finishHandLR() {
        finishHand(true);
        finishHand(false);
    }

    void finishHand(bool isR) {
        var target = isR ? HandR : HandL;
        target.finish();
    }

    void resetHeadSprite() {
        HeadSprite.sprite = HeadA;
        HeadSprite.flipX = false;
    }

    /// <summary>
    /// Every hit also starts JointShake with a 0.25 block and duration 15, on top of the base
    /// damage handling.
    /// </summary>
    protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID) {
        base.onDamageHit(data, owner, partsID);
        JointShake.setup(Extentions.block(0.25f), 15f);
    }

    /// <summary>
    /// Switches to the Die state, stops the BGM if a BgmManager exists, sets the volcano boss
    /// achievement flag, and disposes a large meteor that is still active.
    /// </summary>
    protected override void onDie(GameModel owner) {
        base.onDie(owner);
        setState(DRState.Die);
        // 倒した時点で音楽は消す
        BgmManager.Instance?.stopBGM();

        SystemManager.Instance.achievement.setAchievement(Achievement.Flag.VolcanoBoss);

        if(meteorCreated != null && meteorCreated.activeSelf) {
            meteorCreated.GetComponent<BulletMeteor>().dispose();
        }
    }

    #region Think
    Manager thinkTable { get; set; }

    /// <summary>
    /// Each think.State names a DRState start state. The three Random tables are tagged with levels
    /// 0, 1 and 2 and chained with next, and thinkTable.level chooses among them. The three large
    /// meteor entries carry a condition that blocks them while meteorCreated is active, so a second
    /// large meteor is not started while one is still active. The numbers passed to add are 50 for
    /// most entries and 25 or 15 for the meteor ones.
    /// </summary>
    void setupThink() {
        thinkTable = new Manager(this);

        app.think.State thinkEasyL = new app.think.State((int)DRState.AttackFlameLStart).timer(0, 600f);
        app.think.State thinkEasyR = new app.think.State((int)DRState.AttackFlameRStart).timer(0, 600f);
        app.think.State thinkEasyFlame = new app.think.State((int)DRState.AttackFlameHomingStart).timer(0, 600f);

        app.think.State thinkHard = new app.think.State((int)DRState.AttackMeteorStartEasyLR).timer(1, 1200f);
        app.think.State thinkHardB = new app.think.State((int)DRState.AttackMeteorStartEasyRL).timer(1, 1200f);
        app.think.State thinkHardM = new app.think.State((int)DRState.AttackMeteorStartHardLR).timer(1, 1200f);
        app.think.State thinkHardMB = new app.think.State((int)DRState.AttackMeteorStartHardRL).timer(1, 1200f);

        app.think.State thinkInsane = new app.think.State((int)DRState.AttackBiteHomingStart).timer(2, 300f);
        app.think.State thinkInsaneB = new app.think.State((int)DRState.BiteComboHoming00).timer(2, 600f);

        app.think.State thinkBallEasyA = new app.think.State((int)DRState.DragonBallEasyA).timer(3, 600f);
        app.think.State thinkBallEasyB = new app.think.State((int)DRState.DragonBallEasyB).timer(3, 600f);
        app.think.State thinkBallEasyC = new app.think.State((int)DRState.DragonBallEasyC).timer(3, 600f);
        app.think.State thinkBallHardA = new app.think.State((int)DRState.DragonBallHardA).timer(3, 900f);
        app.think.State thinkBallHardB = new app.think.State((int)DRState.DragonBallHardB).timer(3, 900f);
        app.think.State thinkSuperInsaneHand = new app.think.State((int)DRState.AttackHandRL).timer(4, 300f);
        
        app.think.State thinkSuperInsane = new app.think.State((int)DRState.AttackMeteorLargeLStart)
            .timer(4, 600f)
            .conditional(() => { return meteorCreated == null || !meteorCreated.activeSelf; });
        app.think.State thinkSuperInsaneB = new app.think.State((int)DRState.AttackMeteorLargeCStart)
            .timer(4, 600f)
            .conditional(() => { return meteorCreated == null || !meteorCreated.activeSelf; });
        app.think.State thinkSuperInsaneC = new app.think.State((int)DRState.AttackMeteorLargeRStart)
            .timer(4, 600f)
            .conditional(() => { return meteorCreated == null || !meteorCreated.activeSelf; });

        // The level 0 table offers flame sweeps, the single bite, single dragon balls and large
        // meteors.
        Random roteEasy = new Random()
            .level(0)
            .add(thinkEasyL, 50f)
            .add(thinkEasyR, 50f)
            .add(thinkInsane, 50f)
            .add(thinkBallEasyA, 50f)
            .add(thinkBallEasyB, 50f)
            .add(thinkBallEasyC, 50f)
            .add(thinkSuperInsane, 25)
            .add(thinkSuperInsaneB, 25)
            .add(thinkSuperInsaneC, 25);
        // The level 1 table adds the hand attack and the Easy meteor patterns to the level 0
        // entries.
        Random roteNormal = new Random()
            .level(1)
            .add(thinkEasyL, 50f)
            .add(thinkEasyR, 50f)
            .add(thinkInsane, 50f)
            .add(thinkBallEasyA, 50f)
            .add(thinkBallEasyB, 50f)
            .add(thinkBallEasyC, 50f)
            .add(thinkSuperInsaneHand, 50f)
            .add(thinkHardB, 50f)
            .add(thinkHard, 50f)
            .add(thinkSuperInsane, 25)
            .add(thinkSuperInsaneB, 25)
            .add(thinkSuperInsaneC, 25);
        // The level 2 table swaps in homing flame, the bite combo, the Hard dragon balls and the
        // Hard meteor patterns, and offers no large meteor.
        Random roteInsane = new Random()
            .level(2)
            .add(thinkEasyFlame, 50f)
            .add(thinkInsaneB, 50f)
            .add(thinkBallHardA, 50f)
            .add(thinkBallHardB, 50f)
            .add(thinkHardMB, 15)
            .add(thinkHardM, 15);

        roteEasy.next(roteNormal)
            .next(roteInsane);
        thinkTable.add(roteEasy);
    }

    /// <summary>
    /// Runs on entering Wait. It reads a fresh level and sets the think timer to 30 at level 2 and
    /// 60 otherwise, so the boss acts more often at the top level.
    /// </summary>
    void setupWait() {
        int level = getThinkLevel();
        thinkTable.level = level;
        if (level == 2) {
            thinkTable.setThinkTimer(30f);
        } else {
            thinkTable.setThinkTimer(60f);
        }
    }

    /// <summary>
    /// Sets the timer from the level already in thinkTable before switching. Wait's setup event
    /// then sets it again from a freshly read level.
    /// </summary>
    void gotoWait() {
        if (thinkTable.level == 2) {
            thinkTable.setThinkTimer(30f);
        } else {
            thinkTable.setThinkTimer(60f);
        }
        setState(DRState.Wait);
    }

    /// <summary>
    /// Called each think tick while in Wait, and directly after a final bite. The timer is advanced
    /// by deltaTime, and a new level is read just before execute picks an entry.
    /// </summary>
    void think() {
        cachedAnimator.enabled = false;

        updateWaitSprite();

        thinkTable.updateThinkTimer(deltaTime);
        if (thinkTable.isThinkable) {
            thinkTable.level = getThinkLevel();
            thinkTable.execute();
        }
    }
    #endregion

    /// <summary>
    /// Chooses the head sprite from the player's X offset. The ±60 checks come before the ±30
    /// checks so the larger turn wins. For example, dist 70 gives HeadC, dist -45 gives HeadB
    /// flipped, and dist 10 gives HeadA.
    /// </summary>
    void updateWaitSprite() {
        var dist = playerPosition.x - position.x;
        if (dist >= 60f) {
            HeadSprite.sprite = HeadC;
            HeadSprite.flipX = false;
        } else if (dist <= -60f) {
            HeadSprite.sprite = HeadC;
            HeadSprite.flipX = true;
        } else if (dist >= 30f) {
            HeadSprite.sprite = HeadB;
            HeadSprite.flipX = false;
        } else if (dist <= -30f) {
            HeadSprite.sprite = HeadB;
            HeadSprite.flipX = true;
        } else {
            HeadSprite.sprite = HeadA;
            HeadSprite.flipX = false;
        }
    }

    float actionTimer { get; set; }
    int index { get; set; }
    HomingMode homingMode { get; set; } = HomingMode.Default;
    /// <summary>
    /// Counts down from 20, the value setHeadPriority sets. updateNeck divides by 20 to get its
    /// blend rate, so the two numbers must match.
    /// </summary>
    private float lerpTimer { get; set; } = 0f;
    /// <summary>
    /// Layout A places the segments on a line from the base anchors to the head. X runs from
    /// BackBase.x to the head's x in steps of 1/(front+back): back segments take steps 0..back-1
    /// and front segments continue after them. With three of each, BackBase.x 0 and head x 60, the
    /// back segments sit at X 0, 10, 20 and the front at 30, 40, 50. Z is always 0.
    /// </summary>
    void calcVelocityA() {
        Vector3 delta = position - FrontBase;

        float frontRate = 1f / NeckFront.Count;
        float allRate = 1f / (NeckFront.Count + NeckBack.Count);

        for (int i = 0; i < NeckFront.Count; i++) {
            var target = NeckFront[i];
            Vector3 velocity = Vector3.zero;
            velocity.y = FrontBase.y + delta.y * frontRate * i;
            velocity.x = BackBase.x + (position.x - BackBase.x) * allRate * (i + NeckBack.Count);
            velocitiesA[i] = velocity;
        }

        // The back segments' Y runs from BackBase.y toward FrontBase.y, also stepped by the front
        // list's rate.
        delta = FrontBase - BackBase;
        for (int i = 0; i < NeckBack.Count; i++) {
            var target = NeckBack[i];
            Vector3 velocity = Vector3.zero;
            velocity.y = BackBase.y + delta.y * frontRate * i;
            velocity.x = BackBase.x + (position.x - BackBase.x) * allRate * i;
            velocitiesA[NeckFront.Count + i] = velocity;
        }
    }

    /// <summary>
    /// Layout B hangs the chain between the head and the fixed point (0,-50,0). count rises from 1
    /// at the last front segment to the total at NeckBack[0], and each segment's rate is derived
    /// from allRate * count. Z is always 0.
    /// </summary>
    void calcVelocityB() {
        Vector3 delta = new Vector3(0f, -50f, 0f) - position;

        float allRate = 1f / (NeckFront.Count + NeckBack.Count);
        int count = 0;

        for (int i = NeckFront.Count - 1; i >= 0; i--) {
            var target = NeckFront[i];
            count++;
            Vector3 velocity = Vector3.zero;

            float rate = (allRate * count).sq();
            velocity.x = position.x + delta.x * rate;
            velocity.y = position.y + delta.y * rate;
            velocitiesB[i] = velocity;
        }

        for (int i = NeckBack.Count - 1; i >= 0; i--) {
            var target = NeckBack[i];
            count++;
            Vector3 velocity = Vector3.zero;

            float rate = (allRate * count).sq();
            velocity.x = position.x + delta.x * rate;
            velocity.y = position.y + delta.y * rate;
            velocitiesB[NeckFront.Count + i] = velocity;
        }
    }

    /// <summary>
    /// In Default mode, rate = lerpTimer/20 starts fully on layout B and drifts to A as the timer
    /// runs out. Linear mode uses 1 - lerpTimer/20, going from A to B. For example, lerpTimer 5 in
    /// Default gives rate 0.25, a quarter of the way from A toward B. Once the timer reaches 0,
    /// only the target layout is computed.
    /// </summary>
    void updateNeck() {
        if(this.homingMode == HomingMode.Default) {
            if(lerpTimer <= 0) {
                calcVelocityA();
                int count = 0;
                foreach (var neck in NeckFront) {
                    neck.position = velocitiesA[count++];
                }
                foreach (var neck in NeckBack) {
                    neck.position = velocitiesA[count++];
                }
            } else {
                calcVelocityA();
                calcVelocityB();
                float rate = lerpTimer / 20f;
                int count = 0;
                foreach (var neck in NeckFront) {
                    // Arguments are evaluated left to right, so velocitiesA[count] is read before
                    // count++ and both arrays use the same index.
                    neck.position = Vector3.Lerp(velocitiesA[count], velocitiesB[count++], rate);
                }
                foreach (var neck in NeckBack) {
                    neck.position = Vector3.Lerp(velocitiesA[count], velocitiesB[count++], rate);
                }
            }
        } else {
            if (lerpTimer <= 0) {
                calcVelocityB();
                int count = 0;
                foreach (var neck in NeckFront) {
                    neck.position = velocitiesB[count++];
                }
                foreach (var neck in NeckBack) {
                    neck.position = velocitiesB[count++];
                }
            } else {
                calcVelocityA();
                calcVelocityB();
                float rate = 1f - (lerpTimer / 20f);
                int count = 0;
                foreach (var neck in NeckFront) {
                    neck.position = Vector3.Lerp(velocitiesA[count], velocitiesB[count++], rate);
                }
                foreach (var neck in NeckBack) {
                    neck.position = Vector3.Lerp(velocitiesA[count], velocitiesB[count++], rate);
                }
            }
        }
        // Clamped at 0 so the blend branches stop and the rate never goes negative.
        if(lerpTimer > 0) {
            lerpTimer -= deltaTime;
            if(lerpTimer <= 0) {
                lerpTimer = 0;
            }
        }
    }

    /// <summary>
    /// Neck positions are recomputed every frame from the current position, after base.Update has
    /// run.
    /// </summary>
    protected override void Update() {
        base.Update();

        updateNeck();
        thinkTable.update(deltaTime);
    }

    protected override void start() {
        base.start();

        // Sets the initial moveDirection to -π/2 radians after the base start logic.
        moveDirection = -Mathf.PI / 2f;
    }

    /// <summary>
    /// Default makes layout A the neck's resting shape and Linear makes layout B the resting shape.
    /// setHeadPriority chooses between them.
    /// </summary>
    private enum HomingMode { Default, Linear }
}
}
