/*
 * Moves the enemy along moveDirection on every update. After a terrain hit, it first reflects that
 * direction about the hit normal.
 */
using UnityEngine;

namespace app.boundsphere.action {
  public class Loop : app.enemy.action.Action {
    public override void update() {
      base.update();

      if (cachedEnemy.terrainHitResult.HasValue) {
        var n = cachedEnemy.terrainHitResult.Value.normal;
        float baseDir = (cachedEnemy.moveDirection + Mathf.PI).normalizeRad();
        float delta = Mathf.Atan2(n.y, n.x).normalizeRad() - baseDir;
        // Mirrors the reversed direction about the normal. Moving at -π/4 into a floor with normal
        // π/2 gives baseDir 3π/4, delta -π/4 and a new direction of π/4.
        cachedEnemy.moveDirection = (baseDir + delta.normalizeRad() * 2f).normalizeRad();
      }
      cachedEnemy.moveDeltaDirection(cachedEnemy.moveDirection);
    }
  }
}
