/*
 * Drives the ball sprite's scale between one and targetScale over duration, weighted by pi().sin()
 * of the progress. It resets the scale to one when the action ends.
 */
using UnityEngine;

namespace app.ball.action {
  public class Scale : Action {
    private Vector3 targetScale {
      get;
      set;
    }

    private Vector3 startScale {
      get;
      set;
    }

    private float duration {
      get;
      set;
    }

    private float timer {
      get;
      set;
    }

    public Scale(float duration, Vector3 targetScale) {
      this.duration = duration;
      this.targetScale = targetScale;
    }

    public override void start() {
      base.start();
      // The start scale is always one, not the sprite's current scale.
      startScale = Vector3.one;
      timer = 0f;
    }

    public override void update() {
      base.update();
      timer += deltaTime;
      if (timer >= duration) {
        // Clamping keeps the progress at or below 1 on the last frame, even when deltaTime
        // overshoots.
        timer = duration;
        isFinished = true;
      }

      float t = (timer / duration).pi().sin();
      cachedBall.SpriteTransform.localScale = Vector3.Lerp(startScale, targetScale, t);
    }

    public override void end() {
      // The reset happens whenever the action ends, even if it ends before the duration runs out.
      cachedBall.SpriteTransform.localScale = Vector3.one;
      base.end();
    }
  }
}
