/*
 * Drops divX small meteors, one each time duration elapses. X steps evenly from 180 to -180, or
 * from -180 to 180 when inverse is set. Y cycles through divY rows from -20 down to -100. Each
 * meteor is requested from the dragon's small pool. It is placed diagonally away from its target,
 * with targetPos, owner and level set, and a sound plays for each one. After the last column the
 * action finishes.
 */
using UnityEngine;

namespace app.dragon.action {
  internal class AttackMeteor : Action {
    private const float StartX = 180f;
    private const float EndX = -180f;
    private const float StartY = -20f;
    private const float EndY = -100f;

    private float timer {
      get;
      set;
    }

    private float duration {
      get;
      set;
    }

    private int indexX {
      get;
      set;
    }

    private int indexY {
      get;
      set;
    }

    private bool inverse {
      get;
      set;
    }

    private int divX {
      get;
      set;
    } = 16;

    private int divY {
      get;
      set;
    } = 3;

    private Vector3 pos = Vector3.zero;

    public AttackMeteor(int divX, int divY, float duration, bool inverse) {
      this.divX = divX;
      this.divY = divY;
      this.duration = duration;
      this.inverse = inverse;
    }

    public override void start() {
      base.start();
      timer = 0;
      indexX = 0;
      indexY = 0;
    }

    public override void update() {
      base.update();
      timer += deltaTime;

      // The first meteor waits one full duration. Subtracting duration later keeps the overshoot,
      // and at most one meteor is spawned per update.
      if (timer >= duration) {
        ObjectPool pool = cachedDragon.meteorSmallPool;
        float startX = inverse ? EndX : StartX;
        float endX = inverse ? StartX : EndX;
        // With divX 16, the step is -360 / 15 = -24, so x runs 180, 156 and so on down to -180.
        pos.x = (endX - startX) / (divX - 1) * indexX + startX;
        // -80 is EndY - StartY. With divY 3, the rows are -20, -60 and -100.
        pos.y = -80f / (divY - 1) * indexY + StartY;
        var bullet = pool.request<app.bullet.Bullet>(app.manager.GameManager.temp);
        cachedDragon.requestSE(0, 7);
        bullet.owner = cachedDragon;
        // The meteor starts 10f.block() away from its target along the π/4 angle and is given the
        // target as targetPos.
        bullet.transform.position = pos + new Vector3(10f.block() * (Mathf.PI / 4f).cos(), 10f.block() * (Mathf.PI / 4f).sin());
        bullet.targetPos = pos;
        bullet.level = cachedDragon.level;

        indexX++;
        // The action finishes here, before indexY and timer advance, so those values are left
        // unchanged.
        if (indexX >= divX) {
          isFinished = true;
          return;
        }

        indexY = (indexY + 1) % divY;
        timer -= duration;
      }
    }
  }
}
