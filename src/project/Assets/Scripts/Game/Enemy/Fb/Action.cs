/*
 * Forest boss actions: two spawners pull bullets from an ObjectPool every timing units until
 * maxCount is reached, and ControlHand gives one command to a boss hand. Each spawned bullet takes
 * the boss as owner and copies its level.
 */
using UnityEngine;
using app.bullet;
using app.fb.action;

namespace app.fb.action
{
  /// <summary>
  /// 根を作成.
  /// </summary>
  public class CreateRoot:enemy.action.Action
  {
    public int maxCount{ get; set; }
    public float timing { get; set; }
    ObjectPool pool { get; set; }

    int count { get; set; }
    float timer { get; set; }

    public CreateRoot(ObjectPool p)
    {
      pool = p;
    }

    public override void start()
    {
      base.start();
      count = 0;
      timer = 0f;

    }

    public override void update()
    {
      base.update();
      // The check comes before the timer advances, so timing 30 and maxCount 3 spawn roots on the
      // updates after the timer reaches 30, 60 and 90, each at the player's current position;
      // subtracting timing keeps overshoot.
      if(timer >= timing)
      {
        timer -= timing;
        ++count;

        Bullet bullet = pool.request<Bullet>(manager.GameManager.objectPoolParent);
        bullet.owner = cachedGameModel;        
        bullet.level = cachedGameModel.level;
        bullet.position = manager.GameManager.player.position;

        // Counted after spawning, so exactly maxCount roots are made, and maxCount 0 still yields
        // one.
        if(count >= maxCount)
        {
          isFinished = true;
          return;
        }
      }
      timer += deltaTime;
    }
  }

  public class ControlHand:enemy.action.Action
  {
    public bool isLeftHand{ get; set; }
    public bool pattern { get; set; }
    public bool isPress { get; set; }
    public override void start()
    {
      base.start();
      // The as-cast gives null for other enemy types, and the next line then throws.
      EnemyForestBoss boss = cachedEnemy as EnemyForestBoss;
      ForestBossHand hand = isLeftHand ? boss.HandL : boss.HandR;
      // pattern is copied onto the hand only for a press; a chase ignores it.
      if(isPress)
      {
        hand.pattern = pattern;
        hand.setPress();
      }else
      {
        hand.setChase();
      }
    }

    public override void update()
    {
      base.update();
      // The hand command is already issued in start, so the action finishes on its first update.
      isFinished = true;
    }
  }

    /// <summary>
    /// スパイクを作成.
    /// </summary>
  public class CreateSpike:enemy.action.Action
  {
    public int maxCount{ get; set; }
    public float timing { get; set; }
    ObjectPool pool { get; set; }

    int count { get; set; }
    float timer { get; set; }

    public CreateSpike(ObjectPool p)
    {
      pool = p;
    }

    public override void start()
    {
      base.start();
      count = 0;
      timer = 0f;

    }

    public override void update()
    {
      base.update();
      if(timer >= timing)
      {
        timer -= timing;
        ++count;
        app.bullet.BulletSpike spike = pool.request<app.bullet.BulletSpike>(manager.GameManager.objectPoolParent);
        
        spike.owner = cachedGameModel;
        spike.level = cachedGameModel.level;
        // Spikes appear above the boss at a random horizontal offset between block(-5) and
        // block(5) and a height of block(5).
        spike.position =  cachedEnemy.position + new Vector3(Extentions.block( UnityEngine.Random.Range(-5f , 5f)),
                Extentions.block(5f),
                0f);

        if(count >= maxCount)
        {
          isFinished = true;
          return;
        }
      }
      timer += deltaTime;
    }
  }

}
