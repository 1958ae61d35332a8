/*
 * Bobs a stage-select cloud above its starting height, with a random phase chosen in Start so each
 * cloud moves on its own timing.
 */
namespace app {
  public class StageSelectCloud : UnityEngine.MonoBehaviour {
    UnityEngine.Vector3 pos;
    float initY { get; set; }
    float timer { get; set; }
    float offset { get; set; }
    void Start() {
      this.pos = transform.localPosition;
      this.initY = pos.y;
      this.offset = AppRandom.range( AppRandom.freeRandom, 0f, UnityEngine.Mathf.PI );
    }

    void Update() {
      this.timer += manager.DeltaTimeController.getDeltaTime( manager.DeltaTimeController.Type.Game );
      // The sine plus 1 runs from 0 to 2, so y stays between initY and initY + 10; one cycle takes
      // 2π/0.01, about 628 units of game time.
      this.pos.y = initY + ( UnityEngine.Mathf.Sin( timer * 0.01f + offset ) + 1f ) * 5f;
      transform.localPosition = pos;
    }
  }
}
