/*
 * Spike trap cycling Wait (animation 0, Timer(60)) to Attack (animation 1, Timer(60)) to Return
 * (animation 2, Timer(120)) and back to Wait. Each state's setup event switches and plays its
 * animation. Only Attack adds RequestCollision(0), so the spikes can hit only during that phase.
 */
using UnityEngine;
using app.manager;
using app.gamemodel.action;

namespace app {
  public class TrapSpike : Enemy {
    public enum TAState {
      Wait,
      Damage,
      Attack,
      Return,
    }
    [SerializeField]
    SpriteAnimation Animation;

    protected override void Awake()
    {
      base.Awake();
      isTrap = true;
      isNoTerrainHit = true;
      DamageColliderID = -1;
      createStateList<TAState>();
      createState((int)TAState.Wait)
        .addSetupEvent(() => {
          Animation.setAnimationIndex(0);
          Animation.play();
        })
        .add(new Timer(60))
        .addThinkFinishedEvent(() => {
          setState(TAState.Attack);
        });

      createState((int)TAState.Attack)
        .addSetupEvent(() => {
          Animation.setAnimationIndex(1);
          Animation.play();
        })
        .add(new RequestCollision(0))
        .add(new Timer(60))
        .addThinkFinishedEvent(() => {
          setState(TAState.Return);
        });
      createState((int)TAState.Return)
        .addSetupEvent(() => {
          Animation.setAnimationIndex(2);
          Animation.play();
        })
        .add(new Timer(120))
        .addThinkFinishedEvent(() => {
          setState(TAState.Wait);
        });
    }
  }
}
