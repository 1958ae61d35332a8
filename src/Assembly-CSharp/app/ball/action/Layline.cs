/*
 * Creates lay lines for the given positions through the ball and finishes at once in start. It
 * keeps the pooled objects it receives, so end can dispose of them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace app.ball.action {
  public class Layline : Action {
    private Vector3[] positions {
      get;
      set;
    }

    List<PooledObject> layLines {
      get;
      set;
    } = new List<PooledObject>(5);

    public Layline(Vector3[] positions) {
      this.positions = positions;
    }

    public override void start() {
      base.start();
      // The list is reused on every start, so it is cleared first; otherwise end would dispose of
      // earlier lines again.
      layLines.Clear();
      cachedBall.createLayline(positions, layLines);
      isFinished = true;
    }

    public override void end() {
      foreach (var pool in layLines) {
        pool.dispose();
      }

      base.end();
    }
  }
}
