/*
 * Bommer variant whose bullets land at most 2 blocks away instead of 4.
 */
namespace app {
	//アイスボマー
	public class EnemyBommerIce : EnemyBommer {

		//--------------------------------------------------
		// 処理

		/// <summary>初期化</summary>
		protected override void Awake() {
			base.Awake();

			//着弾距離を短くする
			this.maxDistance = 2.0f;
		}
	}
}
