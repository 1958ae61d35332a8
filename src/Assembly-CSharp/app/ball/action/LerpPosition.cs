/*
 * Moves the ball sprite's local y from its value at start to height over duration, using an eased
 * curve. It sets exactly height once the time is up. Only y changes; x and z stay as they were
 * read in start.
 */
using UnityEngine;

namespace app.ball.action {
  public class LerpPosition : Action {
    private float duration {
      get;
      set;
    }

    private float timer {
      get;
      set;
    }

    private Vector3 pos;

    private float height {
      get;
      set;
    }

    private float original {
      get;
      set;
    }

    public LerpPosition(float duration, float height) {
      this.duration = duration;
      this.height = height;
    }

    public override void start() {
      base.start();
      timer = 0f;
      pos = cachedBall.SpriteTransform.localPosition;
      original = pos.y;
    }

    public override void update() {
      base.update();
      timer += deltaTime;
      // The last frame writes height directly, so an overshooting timer cannot leave the sprite
      // short of its target.
      if (timer >= duration) {
        isFinished = true;
        pos.y = height;
        cachedBall.SpriteTransform.localPosition = pos;
      } else {
        // The progress timer / duration is below 1 here. For example, duration 2 and timer 1 give
        // 0.5, which is passed to the easing function.
        pos.y = Mathf.Lerp(original, height, EasingLerps.EasingLerp(EasingLerps.EasingLerpsType.Quint_In, EasingLerps.EasingInOutType.Both_InOut, timer / duration, 0f, 1f, 1f));
        cachedBall.SpriteTransform.localPosition = pos;
      }
    }
  }
}
