/*
 * Drives a horse enemy through a state machine set up in Awake. Wait stays idle while
 * forceWaitTimer runs down. After that, if the player is within 4 blocks, it rolls for a two-jump
 * sequence or a charge, and it runs after the player beyond PetChaseRange. The charge lifts the
 * body to its centre of gravity and tilts it along the move direction; its finalizer puts both
 * back and starts a cooldown. Automatic death is turned off: onDie enters a Die state whose end
 * marks DieEnd and, outside Arena mode, drops a unique treasure box.
 */
using app.character;
using app.character.action;
using app.enemy.action;
using app.gamemodel.action;
using app.manager;
using UnityEngine;
using Chase = app.enemy.action.Chase;


namespace app {
  public class EnemyHorse : Enemy {
    private enum EOState {
      Wait,
      Damage,
      Run,
      AttackAStart,
      AttackA,
      AttackBStart,
      AttackB,
      AttackCStart,
      AttackCEnd,
      JumpStart,
      JumpStartNW,
      JumpLoop,
      JumpEnd,
      Die,
    }

    /// <summary>
    /// Static and passed by ref to createStateHash, so all horses share one array.
    /// </summary>
    static int[] stateHashes;
    /// <summary>
    /// Height used as cogOffset; setupAttackA zeroes it and finalizeAttackA restores it.
    /// </summary>
    const float COG = 24f;
    
    int jumpCount { get; set; }
    /// <summary>
    /// Cooldown reduced by deltaTime in updateWait; while it is above 0, Wait makes no decision.
    /// </summary>
    float forceWaitTimer { get; set; }

    protected override void Awake() {
      base.Awake();

      cogOffset = COG;
      autoDieDisabled = true;
      
      createStateHash<EOState>(ref stateHashes);
      createState((int)EOState.Wait)
        .add(new PlayAnimation(AnimationHashes.Wait) { noAutoFinish=true })
        .addThinkEvent(updateWait);
      createState((int)EOState.Damage)
        .add(new PlayAnimation(AnimationHashes.Damage))
        .add(new Timer(1/0.5f*60))
        .addThinkFinishedEvent(() => {
          setState(EOState.Wait);
        });
      // Setup and think both call updateRun, so the target is set at entry and kept current. The
      // sound repeats with loopTimer 12, and the camera shakes for the whole run.
      createState((int)EOState.Run)
        .add(new PlayAnimation(AnimationHashes.Run) { always = true })
        .add(new RequestCommonSE(3,3) { always=true,loopTimer = 12 })
        .add(new RequestCameraShake(PetChaseRange, 0.2f) { always=true })
        .add(new Chase((AnimationHashes.Run,
                        AnimationHashes.Run,
                        AnimationHashes.Run),PetChaseRange.block()) { singleAnimation = true })
        .addSetupEvent(updateRun)
        .addThinkEvent(updateRun)
        .addThinkFinishedEvent(() => {
          setState(EOState.Wait);
        });
      createState((int)EOState.Die)
        .add(new PlayAnimation(AnimationHashes.Die))
        .add(new Timer(1/0.5f*60))
        .addThinkFinishedEvent(finishDie);
      
      createState((int)EOState.AttackAStart)
        .add(new PlayAnimation(AnimationHashes.AttackAStart))
        .add(new Timer(1/1f*60))
        .add(new RequestSE(0,2))
        .add(new AddTempStatus(CharacterTempStatus.AttackStart))
        .addThinkFinishedEvent(() => {
          setState(EOState.AttackCStart);
        });
      createState((int)EOState.AttackA)
        .addSetupEvent(setupAttackA)
        .addThinkEvent(updateAttackA)
        .add(new RequestCommonSE(3,0))
        .add(new PlayAnimation(AnimationHashes.AttackA))
        .add(new RequestCollision(1) { always = true })
        .add(new MoveStraight(4f.block(),20f))
        .add(new SetWeight(-1f))
        .add(new AddTempStatus(CharacterTempStatus.Attack | CharacterTempStatus.HideAttackIcon))
        .addThinkFinishedEvent(() => {
          setState(EOState.AttackCEnd);
        })
        .addFinalizer(finalizeAttackA);
      createState((int)EOState.AttackCStart)
        .add(new RequestCommonSE(3,7))
        .add(new PlayAnimation(AnimationHashes.AttackCStart))
        .add(new AddTempStatus(CharacterTempStatus.AttackStart))
        .addThinkFinishedEvent(() => {
          setState(EOState.AttackA);
        });
      createState((int)EOState.AttackCEnd)
        .add(new PlayAnimation(AnimationHashes.AttackCEnd))
        .addThinkFinishedEvent(() => {
          setWait(1/1f*60);
        });
      createState((int)EOState.AttackBStart)
        .add(new PlayAnimation(AnimationHashes.AttackBStart))
        .add(new Timer(1/2f*60))
        .add(new AddTempStatus(CharacterTempStatus.AttackStart))
        .addThinkFinishedEvent(() => {
          setState(EOState.AttackB);
        });
      createState((int)EOState.AttackB)
        .add(new PlayAnimation(AnimationHashes.AttackB))
        .add(new RequestCollision(3))
        .add(new RequestCameraShake(2.5f,0.2f))
        .add(new AddTempStatus(CharacterTempStatus.Attack))
        .addThinkFinishedEvent(() => {
          setWait(1.5f*60);
        });
      createState((int)EOState.JumpStart)
        .add(new PlayAnimation(AnimationHashes.JumpStart))
        .add(new Timer(1/2f*60))
        .add(new RequestSE(0, 4))
        .add(new AddTempStatus(CharacterTempStatus.AttackStart))
        .addThinkFinishedEvent(() => {
          setState(EOState.JumpLoop);
        });
      createState((int)EOState.JumpLoop)
        .addSetupEvent(setupTargetDirection)
        .add(new PlayAnimation(AnimationHashes.JumpLoop))
        .add(new Parabola(30, 2f.block()))
        .add(new SetWeight(-1f))
        .add(new NoTerrainHit())
        .add(new AddTempStatus(CharacterTempStatus.Attack))
        .addThinkFinishedEvent(() => {
          setState(EOState.JumpEnd);
        });
      createState((int)EOState.JumpEnd)
        .add(new RequestCollision(2))
        .add(new RequestEffect(0,true))
        .add(new RequestCameraShake(2.5f,0.2f))
        .add(new RequestSE(0,3))
        .add(new PlayAnimation(AnimationHashes.JumpEnd))
        .add(new AddTempStatus(CharacterTempStatus.Attack))
        .addThinkFinishedEvent(jumpEnd);
    }
    void updateRun() {
      if (!isFind) { setState(State.Wait); return; }
      targetPos = playerPosition;
    }
    /// <summary>
    /// Example: setWait(1/0.5f*60) arms a 120 cooldown and setWait(1.5f*60) arms 90.
    /// </summary>
    void setWait(float timer) {
      setState(State.Wait);
      forceWaitTimer = timer;
    }
    protected override void onDie(GameModel owner) {
      base.onDie(owner);
      setState(EOState.Die);
    }
    /// <summary>
    /// updateWait zeroes jumpCount before JumpStart. The first landing makes it 1 and loops back to
    /// JumpLoop without the wind-up; the second makes it 2 and ends in a 120 wait.
    /// </summary>
    void jumpEnd() {
      if (++jumpCount == 2) {
        setWait(1/0.5f*60);
      } else {
        setState(EOState.JumpLoop);
      }
    }
    /// <summary>
    /// Moving position to cog and zeroing cogOffset lets the sprite tilt about its centre during
    /// the charge; the shadow is hidden while the body is tilted.
    /// </summary>
    void setupAttackA() {
      setupTargetDirection();
      transform.eulerAngles = new Vector3(0,0,moveDirection.deg());
      shadow.hide(true);
      position = cog;
      cogOffset = 0;
    }
    /// <summary>
    /// A negative dot product between the terrain hit normal and the heading means the charge is
    /// driving into the surface, so it aborts to Wait. Example: heading (1,0) against a wall with
    /// normal (-1,0) gives -1.
    /// </summary>
    void updateAttackA() {
      flipSplite(false);
      if (terrainHitResult != null) {
        var dir = new Vector2(moveDirection.cos(), moveDirection.sin());
        if (terrainHitResult.Value.normal.dot(dir) < 0) {
          setState(EOState.Wait);
        }
      }
    }
    /// <summary>
    /// cogOffset must be restored to COG before the subtraction, which lowers position by 24 to
    /// undo the lift from setupAttackA; the 90 cooldown keeps Wait idle afterwards.
    /// </summary>
    void finalizeAttackA() {
      transform.eulerAngles = Vector3.zero;
      shadow.hide(false);
      forceWaitTimer = 1.5f*60;
      cogOffset = COG;
      position -= new Vector3(0,cogOffset,0);
    }
    /// <summary>
    /// The 0.3 roll is reached only when the 0.2 roll fails. A close player who passes neither roll
    /// gets no attack this think.
    /// </summary>
    void updateWait() {
      if (!isFind) return;

      if (forceWaitTimer > 0) {
        forceWaitTimer -= deltaTime;
        return;
      }

      var dist = getPlayerDistance();
      if (dist <= 4f.block()) {
        if (AppRandom.check(AppRandom.freeRandom,0.2f)) {
          jumpCount = 0;
          setState(EOState.JumpStart);
          return;
        } else if (AppRandom.check(AppRandom.freeRandom,0.3f)) {
          setState(EOState.AttackAStart);
          return;
        }
      }
      if (dist > PetChaseRange.block()) {
        setState(EOState.Run);
        return;
      }
    }
    void finishDie() {
      addStatus(CharacterStatus.DieEnd);
      if (GameManager.Instance.Mode != GameManager.GameMode.Arena) {
        GameManager.Instance.generateTreasureBoxUnique(position, randomSeed);
      }
    }
    protected override void start() {
      base.start();
      requestShadow();
      shadow.setBaseSize(48f);
      shadow.setSize(1);
      setState(EOState.Wait);
    }
    /// <summary>
    /// After the base update, keeps the shadow at position and removes DieEnd whenever DieTriggered
    /// is set.
    /// </summary>
    protected override void LateUpdate() {
      base.LateUpdate();
      if (shadow != null) {
        shadow.transform.position = position;
      }
      if (isTempStatus(CharacterTempStatus.DieTriggered)) {
        subStatus(CharacterStatus.DieEnd);
      }
    }
  }

}
