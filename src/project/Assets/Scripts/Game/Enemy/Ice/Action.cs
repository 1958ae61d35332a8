/*
 * Pushes an ice enemy along its moveDirection at speed on each update, at half speed while
 * terrainHitResult is non-null, and never sets isFinished itself.
 */
namespace app.ice.action 
{
  class Tackle:enemy.action.Action
  {
    float speed { get; set; } = 10f;

    public Tackle(float speed)
    {
      this.speed = speed;
    }

    public override void update()
    {
      base.update();
			
		//地面にいるときはスピードを半分に
      float workSpeed = speed;
      if(cachedEnemy.terrainHitResult != null)
      {
        workSpeed *= 0.5f;
      }
      //向いている方向に動いていく
      cachedEnemy.moveDelta(workSpeed * cachedEnemy.moveDirection.cos() , workSpeed * cachedEnemy.moveDirection.sin());
    }
  }
}
