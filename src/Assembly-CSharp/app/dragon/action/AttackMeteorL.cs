/*
 * Spawns one large meteor from the dragon's meteor pool in a single start call and plays a sound.
 * The meteor starts diagonally away from targetPos, gets the dragon as owner and its level, and is
 * stored in meteorCreated.
 */
using UnityEngine;

namespace app.dragon.action {
  internal class AttackMeteorL : Action {
    private Vector3 targetPos {
      get;
      set;
    }

    public AttackMeteorL(Vector3 targetPos) {
      this.targetPos = targetPos;
    }

    public override void start() {
      base.start();
      // The action is finished within start, so it needs no update.
      isFinished = true;
      var bullet = cachedDragon.meteorPool.request<app.bullet.Bullet>(app.manager.GameManager.temp);
      cachedDragon.requestSE(0, 7);
      bullet.owner = cachedDragon;
      bullet.level = cachedDragon.level;
      bullet.transform.position = targetPos + new Vector3(10f.block() * (Mathf.PI / 4f).cos(), 10f.block() * (Mathf.PI / 4f).sin());
      bullet.targetPos = targetPos;
      cachedDragon.meteorCreated = bullet.gameObject;
    }
  }
}
