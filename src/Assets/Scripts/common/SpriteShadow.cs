/*
 * Shows a shadow sprite scaled by a size relative to a 128 default, and initialize re-enables its
 * renderer.
 */
using app;

using UnityEngine;

namespace app {
public class SpriteShadow : PooledObject
{
	private const float DefaultSize = 128;
	private float baseSize { get; set; } = 32;

	[SerializeField]
	private SpriteRenderer Sprite;

	public override void initialize()
	{
		base.initialize();

		this.Sprite.enabled = true;
	}

	public void hide(bool flag)
	{
		this.Sprite.enabled = !flag;
	}

	public void setBaseSize(float f) {
		this.baseSize = f;
	}

	public void setDrawPriority( int x) {
		this.Sprite.sortingOrder = x;
	}

	public void setSize( float f ) {
		// Example: baseSize 32 gives a factor of 0.25, so setSize(2) makes the X and Y scale 0.5.
		float scale = this.baseSize / DefaultSize;
		this.transform.localScale = new Vector3( scale * f , scale * f  , 1 );
	}
}
}
