/*
 * Rotating flame trap. In Wait it keeps turning, rotates the Flame child and sprite to match, and
 * holds a collision request. A hit it receives deals no damage but switches it to Damage, which
 * hides the flame for Timer(180). The finalizer then shows the flame again, and the trap goes back
 * to Wait.
 */
using UnityEngine;
using app.manager;
using app.gamemodel.action;

namespace app {
  public class TrapFlame : Enemy {
    public enum TAState {
      Wait,
      Damage,
    }

    [SerializeField]
    Transform Flame;
    [SerializeField]
    Sprite[] Sprite;

    protected override void Awake()
    {
      base.Awake();
      isNoTerrainHit = true;
      createStateList<TAState>();
      createState((int)TAState.Wait)
        .addThinkEvent(updateWait)
        .add(new RequestCollision(1) {
          always = true,
        })
        .add(new Endless());

      createState((int)TAState.Damage)
        .addSetupEvent(
          () => {
            Flame.gameObject.SetActive(false);
          })
        .add(new Timer(180))
        .addThinkFinishedEvent(
          () => {
            setState(TAState.Wait);
          })
        .addFinalizer(
          () => {
            Flame.gameObject.SetActive(true);
          });
      isTrap = true;
    }

    void updateWait()
    {
      // Turns by 0.04 radians per unit of deltaTime; normalizeRad keeps the angle wrapped so it
      // cannot grow without bound.
      moveDirection += deltaTime * 0.04f;
      moveDirection = moveDirection.normalizeRad();
      Flame.transform.localRotation = Quaternion.Euler(0, 0, moveDirection.deg());

      var dir = GameModel.getDirection(moveDirection);
      cachedSprite.sprite = Sprite[(int)dir];
    }

    protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID)
    {
      // Damage is zeroed before the base handler runs, so the trap never loses health while the
      // rest of the hit handling still happens.
      data.damage = 0;
      base.onDamageHit(data, owner, partsID);
      setState(State.Damage, true);
    }

    protected override void start()
    {
      base.start();
      setState(TAState.Wait);
    }
  }
}
