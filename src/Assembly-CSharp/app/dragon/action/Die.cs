/*
 * Creates the effect at the target sprite's position on start. Once timer, which adds up
 * deltaTime, reaches 30, it hides the sprite and finishes.
 */
using UnityEngine;

namespace app.dragon.action {
  internal class Die : Action {
    private SpriteRenderer targetSprite {
      get;
      set;
    }

    private GameObject effect {
      get;
      set;
    }

    private float timer {
      get;
      set;
    }

    public Die(SpriteRenderer targetSprite, GameObject effect) {
      this.targetSprite = targetSprite;
      this.effect = effect;
    }

    public override void start() {
      base.start();
      Object.Instantiate(effect, targetSprite.transform.position, Quaternion.identity, app.manager.GameManager.temp);
    }

    public override void update() {
      base.update();
      timer += deltaTime;
      // The sprite stays visible while the effect plays and is only disabled after the timer
      // passes 30.
      if (timer >= 30f) {
        targetSprite.enabled = false;
        isFinished = true;
      }
    }
  }
}
