/*
 * Steps a SpriteRenderer through Sprites, one frame per Duration of the chosen delta-time type.
 * When Works is non-empty, setup on the first Update after enabling or setAnimationIndex replaces
 * Sprites with Works[animationIndex].Sprites and restarts from frame 0. After the last frame it
 * either loops or stops playing.
 */
using System;

using app.manager;

using UnityEngine;

namespace app {
[RequireComponent(typeof(SpriteRenderer))]
public class SpriteAnimation : PooledObject
{
	[Serializable]
	public class Work
	{
		[SerializeField]
		public string Text;

		[SerializeField]
		public Sprite[] Sprites;
	}
	[ SerializeField ] private Work[]    Works;
	[ SerializeField ] private Sprite[]  Sprites;
	[ SerializeField ] private float     Duration;
	[ SerializeField ] private bool      AutoPlay           = true;
	[ SerializeField ] private bool      AutoDeactivate;
	[ SerializeField ] private bool      Looping;
	[ SerializeField ] private bool      AutoFlip;
	[ SerializeField ] private DeltaTimeController.Type Type = DeltaTimeController.Type.StageUpdate;


	private int          idx { get; set; }
	private float        timer { get; set; }
	public  SpriteRenderer sprite { get; private set; }
	public  bool         isPlay { get; private set; }
	private bool         isFirstUpdate { get; set; } = true;
	private bool         flipY { get; set; }
	public int animationIndex { get; set; }

	public Sprite getSprte( int table , int id) {
		return this.Works[table].Sprites[id];
	}

	private void Awake()
	{
		this.sprite = this.GetComponent<SpriteRenderer>();
	}

	public void play()
	{
		this.isPlay             = true;
		this.sprite.enabled = true;

		// With AutoFlip, successive plays alternate between unflipped and flipped.
		if(this.AutoFlip) {
			this.sprite.flipY = this.flipY;
			this.flipY        = !this.flipY;
		}
	}

	public void stop()
	{
		this.isPlay             = false;
		this.sprite.enabled = false;
	}

	private void OnEnable()
	{
		if(this.AutoPlay) {
			this.play();
		}
		this.isFirstUpdate = true;
	}

	public void flip( bool flag ) {
		this.sprite.flipY = flag;
	}

	public void setAnimationIndex( int animationIndex ) {
		// Indexes at or past Works.Length are ignored and leave the current animation untouched.
		if( this.Works.Length <= animationIndex ) {
			return;
		}

		this.animationIndex = animationIndex;

		// Forces setup on the next Update, so the whole selected sequence replaces Sprites and
		// restarts at frame 0.
		this.isFirstUpdate = true;

		if( this.Works == null || this.Works.Length == 0 ) {
			this.sprite.sprite = this.Sprites[0];
		} else {
			this.sprite.sprite = this.Works[animationIndex].Sprites[0];
		}
	}

	private void setup() {
		this.isFirstUpdate = false;
		if( this.Works != null && this.Works.Length != 0 ) {
			this.Sprites = this.Works[this.animationIndex].Sprites;
		}

		this.sprite.sprite = this.Sprites[0];
		this.idx           = 0;
		this.timer         = 0f;
	}

	private void Update()
	{
		if(this.isFirstUpdate) {
			this.setup();
		}

		if(!this.isPlay) {
			return;
		}
		this.timer += DeltaTimeController.getDeltaTime(this.Type);
		// Subtracting Duration keeps leftover time. For example, with Duration 0.1 and timer 0.13,
		// one frame advances and 0.03 carries over. At most one frame advances per Update.
		if(this.timer >= this.Duration) {
			this.timer -= this.Duration;
			this.idx++;
			if(this.idx >= this.Sprites.Length){
				// Short-circuit: dispose runs only with AutoDeactivate, and SetActive(false) runs
				// only if dispose returns false. The loop-or-stop choice below still runs either
				// way.
				if(this.AutoDeactivate && !this.dispose()) {
					this.gameObject.SetActive(false);
				}
				if(this.Looping) {
					this.idx           = 0;
					this.sprite.sprite = this.Sprites[this.idx];
				} else {
					this.isPlay = false;
				}
			} else {
				this.sprite.sprite = this.Sprites[this.idx];
			}
		}
	}
}
}
