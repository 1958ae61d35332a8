/*
 * Fires bullets from the ball at a fixed interval, advancing the firing offset by speed after each
 * shot. When maxCount shots are done it finishes, unless reverse is set. With reverse, it runs one
 * more burst of maxCount shots with speed negated, so the offset sweeps back.
 */
using UnityEngine;

namespace app.ball.action {
  public class CreateRotateBullet : Action {
    private int maxCount {
      get;
      set;
    }

    private float speed {
      get;
      set;
    }

    private float timing {
      get;
      set;
    }

    private float timer {
      get;
      set;
    }

    private float offset {
      get;
      set;
    }

    private int count {
      get;
      set;
    }

    private bool reverse {
      get;
      set;
    }

    private bool flag {
      get;
      set;
    }

    public CreateRotateBullet(int maxCount, float speed, float timing, bool reverse = false) {
      this.maxCount = maxCount;
      this.speed = speed;
      this.timing = timing;
      this.reverse = reverse;
    }

    public override void start() {
      base.start();
      offset = 0f;
      timer = 0f;
      count = 0;
      flag = false;
    }

    public override void update() {
      base.update();
      timer -= deltaTime;
      // timer starts at 0, so the first shot fires on the first update. Adding timing instead of
      // resetting keeps any overshoot, but only one shot fires per update.
      if (timer <= 0f) {
        timer += timing;
        count++;
        cachedBall.createBulletCore(offset);
        Singleton<app.manager.SEManager>.Instance.RequestSE(3, 8);
        offset += this.speed;
        if (count >= maxCount) {
          // With maxCount 3 and speed 10, the offsets are 0, 10 and 20, then 30, 20 and 10 on the
          // reversed pass. The offset is not reset, so the second pass starts where the first one
          // stopped.
          if (this.reverse && !flag) {
            flag = true;
            count = 0;
            this.speed *= -1f;
          }
          else {
            isFinished = true;
          }
        }
      }
    }
  }
}
