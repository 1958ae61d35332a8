/*
 * Tweens the game model's y toward targetPos.y with DOTween over 20 and finishes when the tween
 * completes. Any tween still held is killed on restart and on end.
 */
using UnityEngine;
using DG.Tweening;

namespace app.dragon.action {
  internal class MovePositionY : app.gamemodel.action.Action {
    private Tween tween {
      get;
      set;
    }

    public override void start() {
      base.start();
      if (tween != null) {
        // A restart would otherwise leave two tweens moving the same transform.
        tween.Kill();
      }

      tween = cachedGameModel.transform.DOMoveY(cachedGameModel.targetPos.y, 20f).OnComplete(onComplete);
    }

    private void onComplete() {
      this.isFinished = true;
    }

    public override void end() {
      // Killing the tween on end stops it from moving the model, or marking a finished action,
      // after the action has ended.
      if (tween != null) {
        tween.Kill();
        tween = null;
      }

      base.end();
    }
  }
}
