/*
 * Moves a dropped pickup through numbered states in Update: bouncing from its spawn height,
 * resting until the player is close, rising once collected, then fading before dispose() or
 * Destroy. start() runs lazily on the first Update after initialize, and subclasses hook in
 * through start, checkPickup and onPickup. Distances to GameManager.player are kept squared, and
 * all timing uses the game delta time.
 */
namespace app {
	using System;
	
	using UnityEngine;
	
	using app.manager;

	/// <summary>
	/// ドロップアイテム.
	/// </summary>
	public class DropItem : PooledObject {

		const float gravity = 0.15f;

		const float initSpeedYMin = 2f;

		const float initSpeedYMax = 4f;

		float speedY { get; set; }

		const float speedX = 0.1f;

		float x { get; set; }

		float y { get; set; }

		/// <summary>
		/// Each rebound reverses speedY and keeps 70% of it, so a landing at -3 leaves upward at
		/// 2.1.
		/// </summary>
		const float boundRate = 0.7f;

		const float boundNum = 4f;

		/// <summary>
		/// Simulated bounce height, written into transform y each frame; oy is the floor it lands
		/// on.
		/// </summary>
		float py { get; set; }

		int count { get; set; }

		private float oy = 0;

		private float timer { get; set; }

		Vector3 original { get; set; }

		/// <summary>
		/// State: 0 bouncing, 1 resting, 2 rising after pickup, 3 fading, 4 disposed.
		/// </summary>
		int routine { get; set; }

		/// <summary>
		/// When set, the item can be pulled toward the player, and the pickup radius shrinks from
		/// 64 to 16.
		/// </summary>
		protected bool isInhale { get; set; }

		private bool isInhaleStart { get; set; }

		/// <summary>プレイヤーとの距離(FSQ).</summary>
		protected float playerRangeFSQ { get; private set; }

        private bool isFirstUpdata { get; set; }

		/// <summary>取得モード.</summary>
		public PickupMode pickupMode { get; set; }

		private float speed { get; set; }

		/// <summary>自動ディスポーズ.</summary>
		protected bool autoRelease { get; set; } = true;

        [SerializeField] private ParticleSystem Particle;

        [SerializeField] protected SpriteAnimation Sprite;

        [SerializeField] protected SpriteRenderer Renderer;

        /// <summary>ドロップアイテムピックアップモード</summary>
        public enum PickupMode {
			/// <summary>取得しない.</summary>
			None,
			/// <summary>一定距離で取得.</summary>
			Direct,
			/// <summary>範囲外でも取得する.</summary>
			Always
		}

		public override void initialize() {

			base.initialize();
            // Cleared so that the next Update calls start() again and re-seeds the motion.
            this.isFirstUpdata = false;
		}

		/// <summary>
		///　Start.
		/// </summary>
		protected virtual void start()
        {
			speedY = UnityEngine.Random.Range(initSpeedYMin, initSpeedYMax);
			oy=transform.position.y;
			count = 0;
			x = UnityEngine.Random.Range(-speedX, speedX);
			y = UnityEngine.Random.Range(-speedX, speedX);
			py=transform.position.y;

			if(Particle!=null) Particle.Play();
			if(Sprite!=null) Sprite.enabled=true;
			
					// Direct mode skips the bounce phase and starts in the resting state.
					routine=( pickupMode==PickupMode.Direct ) ? 1 : 0;
			this.timer = 0;
			if(Renderer!=null) {
				Renderer.sortingOrder=0;
				Color col = Renderer.color;
				col.a=1f;
				Renderer.color=col;
			}
			this.isInhaleStart = false;
			this.speed = 0; // 吸引速度.
		}

        /// <summary>
        /// ピックアップ判定.
        /// </summary>
		protected virtual bool checkPickup() {

			// Always ignores distance; otherwise the limits are squared radii: 16 (256) for
			// inhaling items, 64 (4096) for the rest.
			if( pickupMode==PickupMode.Always ) {
				return true;
			}
			if( isInhale ) {
				return ( playerRangeFSQ < (16f*16f) );
			} else {
				return ( playerRangeFSQ < (64f*64f) );
			}
		}

        /// <summary>
        /// 吸引エリアに入っているか？.
        /// </summary>
		private bool checkInhale(){
			return ( playerRangeFSQ < (160f*160f) );
		}

        /// <summary>
        /// ピックアップ時、アイテム個別処理.
        /// </summary>
		public virtual void onPickup(){
		}

        /// <summary>
        /// ピックアップ時の演出開始.
        /// </summary>
        private void pickup()
        {
            onPickup();
			// Switches to the rise state; the timer restarts and the current position anchors the
			// rise.
			routine = 2;
			this.timer = 0;
			if( Renderer!=null ) {
				Renderer.sortingOrder=1;
			}
			original=transform.position;	
		}

        /// <summary>
        /// デルタタイム
        /// </summary>
		protected float deltaTime { get {
			return DeltaTimeController.getDeltaTime(DeltaTimeController.Type.GAME);
		}}
        /// <summary>
        /// 吸引中の処理
        /// </summary>
		private void updateInhale(){

			// Inhale speed grows by 0.5 per unit of deltaTime and is capped at 32 below.
			this.speed+=this.deltaTime*0.5f;

			Vector3 delta = GameManager.player.position - transform.position;
			float dist = delta.magnitudeXY();
			// The step is clamped to the remaining XY distance so the item stops on the player;
			// e.g. speed 40, dt 1, dist 10 gives min(32,10)=10.
			float t = this.speed.min(32)*this.deltaTime;
			t = t.min( dist );
			transform.position=transform.position + delta.normalized * t;
		}
        /// <summary>
        /// Update.
        /// </summary>
        private void Update(){
            if (!isFirstUpdata)
            {
                start();
                this.isFirstUpdata = true;
            }

			if( routine == 3 ) {

                // 寿命.
                float dt = this.deltaTime;
				this.timer+=dt;
				// The fade lasts 30 time units; then routine becomes 4 and the object is disposed,
				// or destroyed if dispose() returns false.
				if( this.timer >= (300f/10f) ){
					routine++;
                    if ( !dispose() ) {
                        Destroy (this.gameObject);
                    }
					return;
				}
				Color col = Renderer.color;
				col.a = 1f - EasingLerps.EasingLerp(EasingLerps.EasingLerpsType.Linear, EasingLerps.EasingInOutType.EasingNone, this.timer/(300f/10f), 0f, 1f,1f);
				Renderer.color = col;
				return;
			}

			if( routine == 2 ) {

                // ピックアップ時演出.
                float dt = this.deltaTime;
				this.timer += dt;
				Vector3 pos = original;
				// Rises 32 units over 6 time units (timer 3 gives +16), then holds.
				pos.y += 32f*((this.timer / 6f).min(1f));
				transform.position=pos;
				if( this.timer >= 6f ){
					routine++;
					this.timer=0;
				}
				return;
			}

			if( routine == 1 ) {

                // 通常動作.
                // プレイヤーとの距離を求める.
                this.playerRangeFSQ = transform.position.lengthXYSq( GameManager.player.position );
                if ( this.checkPickup() ) {
                    this.pickup();
                    return;
                }
                
				// With autoRelease off, the item neither inhales nor expires after 300 time units
				// and stays until picked up.
				if(autoRelease) {
				if( isInhale ) {
					if( isInhaleStart ) {
						this.updateInhale();
						return;
					} else if( this.checkInhale() ){
						this.isInhaleStart = true;
					}
				}

                float dt = this.deltaTime;
				this.timer+=dt;
				if( this.timer>=300f ) {
                    if ( !dispose() ) {
					    Destroy (this.gameObject);
                    }
					return;
				}
				}
			} else {

				// アイテム発射時.
				if( count>=1 ){
					// プレイヤーとの距離を求める.
					this.playerRangeFSQ = transform.position.lengthXYSq( GameManager.player.position );
					if ( this.checkPickup() ) {
						this.pickup();
						return;
					}
					if( isInhale ) {
						if( isInhaleStart ) {
							this.updateInhale();
							return;
						} else if( this.checkInhale() ){
							this.isInhaleStart = true;
						}
					}
				}
				// The inhale trigger is checked from launch, but movement toward the player waits
				// for the first landing (count >= 1) above.
				if( isInhale && !isInhaleStart ){
					this.playerRangeFSQ = transform.position.lengthXYSq( GameManager.player.position );
					if( this.checkInhale() ){
						this.isInhaleStart = true;
					}
				}

				float dt = this.deltaTime;
				py+=this.speedY*dt;
				this.speedY-=gravity*dt;
				
				// 跳ね返り.
				if( speedY<0f && py<=oy ){
					// On the fourth landing the item rests at its current height; earlier landings
					// snap back to the floor and rebound with a sound.
					count++;
					if( count==boundNum ){
						if(Particle!=null)Particle.Stop();
						if(Sprite!=null) Sprite.enabled=false;
						routine=1;
					} else {
						py=oy;
						this.speedY=-this.speedY*boundRate;
						Singleton< SEManager >.Instance.RequestSE( SEManager.SEType.CoinBound );
					}
				}
				Vector3 pos = transform.position;
				pos.x+=x*dt;
				// The y drift is not accumulated: only the per-frame offset y*dt is added to the
				// simulated height.
				pos.y=py+y*dt;

				transform.position=pos;
			}
		}

	}
}
