/*
 * Drives a golem enemy through a state machine built once in Awake. Wait accumulates attackTimer
 * while the player is found, then picks a chase, a close swing (the AttackB chain) or a ranged
 * punch (the Attack chain). The ranged punch spawns a bullet, which onCreateBullet keeps in
 * rocket; two sprites are spread from cog toward it until rocket is null again. Leaving Damage,
 * Attack or AttackBEnd resets attackTimer to 0, so the next attack waits a full AttackTiming.
 */
using UnityEngine;

using app.character.action;
using app.bullet;
using app.character;
using app.enemy.action;
using app.gamemodel.action;
using Chase = app.enemy.action.Chase;
using WaitUntil = app.gamemodel.action.WaitUntil;

namespace app {
  public class EnemyGolem : Enemy {
    private enum EGState {
      Wait,
      Damage,
      AttackStart,
      Attack,
      AttackEnd,
      AttackBStart,
      AttackB,
      AttackBEnd,
      Run,
    }

    [SerializeField]
    private SpriteRenderer PunchB;
    [SerializeField]
    private SpriteRenderer PunchC;
    /// <summary>
    /// The latest bullet from onCreateBullet; the Attack state's WaitUntil finishes only once this
    /// is null, and updateRP does nothing while it is null.
    /// </summary>
    Bullet rocket { get; set; }


    private void setupRP() {
      PunchB.enabled = true;
      PunchC.enabled = true;

      PunchB.transform.position = cog;
      PunchC.transform.position = cog;
    }
    /// <summary>
    /// Places PunchB at about two thirds and PunchC at about one third of the way from cog to the
    /// rocket, both turned to the rocket's angle. Example: a rocket 30 units right of cog gives
    /// leng 30 and direction (1,0), so PunchB sits at cog+(20.01,0), PunchC at cog+(10.02,0), and
    /// the rotation is 0 degrees.
    /// </summary>
    private void updateRP() {
      if (rocket != null) {
        var diff = rocket.position - cog;
        var rad = diff.radZ();
        var deg = rad.deg();
        var leng = diff.magnitude;
        diff = diff.normalized;
        PunchB.transform.position = cog + diff * leng * 0.667f;
        PunchC.transform.position = cog + diff * leng * 0.334f;
        Quaternion rot = Quaternion.Euler(0,0,deg);
        PunchB.transform.rotation = rot;
        PunchC.transform.rotation = rot;
      }
    }
    private void endRP() {
      PunchB.enabled = false;
      PunchC.enabled = false;
    }
    public override void onCreateBullet(int id, Bullet bul) {
      base.onCreateBullet(id, bul);
      rocket = bul;
    }

    protected override void Awake() {
      base.Awake();
      this.createStateList<EGState>();
      createState((int)EGState.Wait)
        .add(new PlayAnimation3(MultiAnimationHashes.Wait) { noAutoFinish=true })
        .addThinkEvent(updateWait);
      createState((int)EGState.Damage)
        .add(new PlayAnimation3(MultiAnimationHashes.Damage))
        .add(new Timer(1/1f*60))
        .add(new ApplyKnockBack())
        .addThinkFinishedEvent(()=>{
          setState(EGState.Wait);
          attackTimer = 0;
        });
      createState((int)EGState.AttackStart)
        .add(new PlayAnimation3(MultiAnimationHashes.AttackStart))
        .addSetupEvent(() => {
          // The aim is captured once at wind-up, so the punch goes where the player stood then;
          // the timer argument works out to 24.
          targetPos = playerPosition;
        })
        .add(new Timer(1/2.5f*60))
        .add(new SetWeight(400))
        .add(new AddTempStatus(CharacterTempStatus.AttackStart))
        .addSetupEvent(setAttackDirection)
        .addThinkFinishedEvent(() => {
          setState(EGState.Attack);
        });
      createState((int)EGState.Attack)
        .addSetupEvent(setupRP)
        .addThinkEvent(updateRP)
        .addFinalizer(endRP)
        .add(new PlayAnimation3(MultiAnimationHashes.Attack))
        .add(new CreateBullet(0, true))
        .add(new SetWeight(400))
        .add(new AddTempStatus(CharacterTempStatus.Attack))
        .add(new WaitUntil(()=>rocket == null))
        .addThinkFinishedEvent(() => {
          setState(EGState.AttackEnd);
          attackTimer = 0;
        });
      createState((int)EGState.AttackEnd)
        .add(new PlayAnimation3(MultiAnimationHashes.AttackStart))
        .addThinkFinishedEvent(() => {
          setState(EGState.Wait);
        });
      createState((int)EGState.AttackBStart)
        .add(new PlayAnimation(AnimationHashes.AttackBStart))
        .add(new Timer(1/1.5f*60))
        .add(new AddTempStatus(CharacterTempStatus.AttackStart))
        .addThinkFinishedEvent(() => {
          setState(EGState.AttackB);
        });
      createState((int)EGState.AttackB)
        .add(new PlayAnimation(AnimationHashes.AttackB))
        .add(new RequestCollision(2))
        .add(new AddTempStatus(CharacterTempStatus.Attack))
        .addThinkFinishedEvent(() => {
          setState(EGState.AttackBEnd);
        });
      createState((int)EGState.AttackBEnd)
        .add(new PlayAnimation(AnimationHashes.AttackBEnd))
        .addThinkFinishedEvent(() => {
          setState(EGState.Wait);
          attackTimer = 0;
        });
      // The chase is given half a block less than ChaseRange, while Wait starts a chase at
      // ChaseRange or more.
      createState((int)EGState.Run)
        .add(new Chase(MultiAnimationHashes.Run,Extentions.block(param.ChaseRange-0.5f)))
        .addSetupEvent(() => {
          targetPos = playerPosition;
        })
        .addThinkEvent(updateRun)
        .addThinkFinishedEvent(() => {
          setState(EGState.Wait);
        });

    }

    /// <summary>
    /// attackTimer keeps counting during the chase, so an attack can start as soon as Wait resumes;
    /// losing the player drops straight to Wait.
    /// </summary>
    private void updateRun() {
      if (!isFind) { setState(EGState.Wait); return; }
      targetPos = playerPosition;
      attackTimer += deltaTime;
    }
    /// <summary>
    /// Range is checked before the timer, so a player at ChaseRange or beyond is chased even when
    /// an attack is due. Example with AttackTiming 3: once the timer reaches 3, a player within 2
    /// blocks gets the AttackB swing, and one farther away but inside ChaseRange gets the rocket
    /// punch.
    /// </summary>
    private void updateWait() {
      if (!isFind) return;
      attackTimer += deltaTime;
      if (getPlayerDistance() >= param.ChaseRange.block()) {
        setState(EGState.Run);
        return;
      } else if (attackTimer >= param.AttackTiming) {
        if (getPlayerDistance() <= 2f.block()) {
          setState(EGState.AttackBStart);
        } else {
          setState(EGState.AttackStart);
        }
      }
    }
  }
}
