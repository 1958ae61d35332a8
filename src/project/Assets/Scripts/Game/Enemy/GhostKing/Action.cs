/*
 * Ghost king attack actions. Each one requests bullets from an EnemyGhostKing pool and scripts
 * them with a custom State made of a Sequence of ordered steps (fade or scale in, sound, wait,
 * move, Kill) plus extra actions added beside it. Spawn data comes from flat float arrays with a
 * fixed stride per bullet. The bullets are released either one every 10 time units or all at once
 * in start. CreateSwordsB holds its swords on a shared launch flag so that they fire together.
 */
using UnityEngine;
using app.ghostking.action;
using app.bullet;
using app.gamemodel.action;
using app.manager;
using DG.Tweening;
using Sequence = app.gamemodel.action.Sequence;
using WaitUntil = app.gamemodel.action.WaitUntil;

namespace app.ghostking.action
{
  /// <summary>
  /// ロングソード作成
  /// </summary>
  public class CreateSwords:enemy.action.Action
  {
    int index { get; set; }
    float timer { get; set; }
    float duration { get; set; }
    float[] works{ get; set; }

    /// <summary>
    /// works is read four floats per sword as x, y, z and direction, and a length that is not a
    /// multiple of 4 leaves its tail unused; duration is how long each sword flies straight.
    /// </summary>
    public CreateSwords(float[] works , float duration = 50f)
    {
      this.works = works;
      this.duration = duration;
    }

    public override void start()
    {
      base.start();
      index = 0;
      // The first sword appears after 10 units; 12 floats produce three swords at 10, 20 and 30.
      timer = 10f;
    }

    /// <summary>
    /// 作成する
    /// </summary>
    /// <param name="index">剣の作成番号</param>
    void createBullet(int index)
    {
      int parentIndex = index * 4;
      Bullet bullet = ((EnemyGhostKing)cachedEnemy).swordPoolB.request<Bullet>(GameManager.objectPoolParent);
      bullet.position = new Vector3( works[parentIndex] , works[parentIndex + 1] , works[parentIndex + 2]);
      bullet.moveDirection = works[parentIndex + 3];

      bullet.rotationZ = works[parentIndex + 3];
      // Starting fully transparent lets the 20-unit DOColor tween fade the sword in to white.
      bullet.cachedSprite.color = new Color(0,0,0,0);
      bullet.level = cachedEnemy.level;

      // createCustomState may return null; setState(0, true) still runs, so the pooled bullet is
      // started either way.
      State state = bullet.createCustomState();
      if(state != null)
      {
        Tweener tweener = bullet.cachedSprite.DOColor(Color.white , 20f);
        // Slash sound, fade in, hold 60, shot sound, then a straight flight at block(20) for
        // duration, ending in Kill.
        Sequence sequence = new Sequence()
        .add(new RequestSE(CommandId.Bullet , (int )Idle.SEs.Slash))
        .add(new TweenAction(tweener))
        .add(new Timer(60f))

        .add(new RequestSE(CommandId.Bullet , (int )Idle.SEs.Shot))
        .add(new MoveStraight(Extentions.block(20f) , duration))
        .add(new RequestCollision((int )CollisionManager.Group.Enemy) , true)
        .add(new bullet.action.Kill());

        state.add( sequence)
        .add(new RequestEffect(0 , false))
        .add(new RequestCollision((int )CollisionManager.Group.Enemy){always = true});
      }
      bullet.setState(0 , true);
    }

    public override void update()
    {
      base.update();
      timer -= deltaTime;
      if(timer <= 0f)
      {
        timer += 10f;
        createBullet(index);
        ++index;
        // Decided after creating, so exactly works.Length / 4 swords are made.
        if(index >= works.Length / 4)
        {
          isFinished = true;
        }
      }
    }
  }

  public class CreateSwordsB:enemy.action.Action
  {
    int index { get; set; }
    float timer { get; set; }
    bool launch { get; set; }

    /// <summary>
    /// 処理開始
    /// </summary>
    public override void start()
    {
      base.start();
      index = 0;
      timer = 10f;
      // launch must return to false so that the swords of a new run wait again.
      launch = false;
    }

    /// <summary>
    /// 作成
    /// </summary>
    /// <param name="index">剣の作成番号</param>
    void createBullet(int index)
    {
      Bullet bullet = ((EnemyGhostKing)cachedEnemy).swordPoolB.request<Bullet>(GameManager.objectPoolParent);
      // Sword positions step by 100 along y -120, giving x -200, -100, 0 and 100; each sword
      // points up and starts at Y scale 0, which the tween grows to 1 over 10 units.
      bullet.position = new Vector3(-200f + index * 100f , -120f , 0f);
      
      bullet.transform.localScale = new Vector3(1f , 0f , 1f);
      bullet.moveDirection = (float)(Mathf.PI * 0.5f);
      bullet.rotationZ =  (float)(Mathf.PI * 0.5f);
      bullet.level = cachedEnemy.level;

      State state = bullet.createCustomState();
      if(state != null)
      {
        Tweener tweener = bullet.transform.DOScaleY(1f , 10f);
        Sequence sequence = new Sequence()
        .add(new TweenAction(tweener))
        .add(new bullet.action.HomingRotation())
        .add(new WaitUntil(()=>
        {
          // The lambda reads this action's launch property, so all swords from one run wait on the
          // same flag.
          return launch;
        }) , true)
        .add(new MoveStraight(Extentions.block(10f) , 50f))
        .add(new bullet.action.Kill());

        state.add( sequence)
        .add(new RequestCollision((int )CollisionManager.Group.Enemy){always = true});
      }
      bullet.setState(0 , true);
    }

    public override void update()
    {
      base.update();
      timer -= deltaTime;
      if(timer <= 0f)
      {
        // Swords 0 to 3 come at 10, 20, 30 and 40, then a 60-unit pause follows; at index 4,
        // launch turns true at 100 and the action finishes.
        if(index == 4)
        {
          launch = true;
          isFinished = true;
        }
        else
        {
          createBullet(index);
          if(index == 3)
          {
            timer += 60f;
          }else
          {
            timer += 10f;
          }
          ++index;
        }
      }
    }
  }
  
  public class CreateBoomerang:enemy.action.Action
  {
    /// <summary>
    /// Triples of x, y and direction: two boomerangs on each side at height 75, the left pair aimed
    /// at -0.375π and the right pair at its mirror -0.625π.
    /// </summary>
    float[] works = new float[]{-180f,75f,Mathf.PI * -0.375f,
    -60f,75f,Mathf.PI * -0.375f,
    60f,75f,Mathf.PI * -0.625f,
    180f,75f,Mathf.PI * -0.625f};

    public override void start()
    {
      base.start();
      // Offsets 0, 3, 6 and 9 select each triple; all four are made at once and the action
      // finishes in start.
      create(0);
      create(3);
      create(6);
      create(9);
      isFinished = true; 
    }

    void create(int index)
    {
      EnemyGhostKing ghost = (EnemyGhostKing)cachedEnemy;
      Bullet bullet = ghost.boomerangPool.request<Bullet>(GameManager.objectPoolParent);
      bullet.position =  new Vector3(works[index] , works[index + 1] , 0f);
      bullet.cachedSprite.color = new Color(0f,0f,0f,0f);
      bullet.transform.rotation = Quaternion.identity;
      bullet.moveDirection = works[index + 2];
      bullet.level = cachedEnemy.level;

      State state = bullet.createCustomState();
      if(state != null)
      {
        Tweener tweener = bullet.cachedSprite.DOColor(Color.white , 20f);
        // Fade in over 20 with a slash sound, hold 60, then the Boomerang motion with sword-group
        // collision until Kill, while the state also carries an effect, a Z spin and a charge
        // sound.
        Sequence sequence = new Sequence()
        .add(new RequestSE(CommandId.Bullet , (int )Idle.SEs.Slash))
        .add(new TweenAction(tweener))
        .add(new Timer(60f))
        
        .add(new bullet.action.Boomerang(Extentions.block(0.15f) , 300f , 0.05f))
        .add(new RequestCollision((int )CollisionManager.Group.Sword){always = true} , true)
        .add(new bullet.action.Kill());
        
        state.add(sequence)
        .add(new RequestEffect(0 , false))
        .add(new bullet.action.RotateAngleZ(0.5f))
        .add(new RequestSE(CommandId.Bullet , (int )Idle.SEs.Charge , 20f));
      }
      bullet.setState(0 , true);
      // Each boomerang is registered with the boss through addGhost after its state is started.
      ghost.addGhost(bullet);
    }
  }

  public class CreateGhost:enemy.action.Action
  {
    int index { get; set; }
    float timer { get; set; }
    bool launch { get; set; }
    float[] works { get; set; }

    /// <summary>
    /// works is read as triples of x, y and direction.
    /// </summary>
    public CreateGhost(float[] works)
    {
      this.works = works;
    }

    public override void start()
    {
      base.start();
      index = 0;
      timer = 10f;
      launch = false;
      // Every ghost is created here at once, and update finishes the action on its first call.
      for(int i=0;i< works.Length / 3;++i)
      {
        create(i * 3);
      }
    }

    void create(int index)
    {
      EnemyGhostKing ghost = (EnemyGhostKing)cachedEnemy;
      Bullet bul = ghost.ghostPool.request<Bullet>(GameManager.objectPoolParent);
      bul.position = new Vector3(works[index] , works[index + 1] , 0f);
      bul.transform.localScale = new Vector3(1f , 0f , 1f);
      bul.transform.rotation = Quaternion.identity;
      bul.moveDirection = works[index + 2];
      bul.cogOffset = Extentions.block(1f);
      bul.level = cachedEnemy.level;
      // A direction with magnitude π/2 or more flips the sprite; π and -3π/4 flip, while 0 and π/4
      // do not.
      if(Mathf.Abs(bul.moveDirection) >= Mathf.PI * 0.5f)
      {
        bul.flipSplite(true);
      }else
      {
        bul.flipSplite(false);
      }
      State state = bul.createCustomState();
      if(state != null)
      {
        Tweener tweener = bul.transform.DOScaleY(1f , 10f);
        Sequence sequence = new Sequence()
        .add(new TweenAction(tweener))

        .add(new WaitUntil(()=>
        {
          // The ghost stays until its status reports DamageHit, then runs its collision step and
          // Kill.
          return bul.isBulletStatus(Bullet.BulletStatus.DamageHit);
        }))
        
        .add(new RequestCollision((int )CollisionManager.Group.EnemyGhost){always = true} , true)
        .add(new bullet.action.Kill());
        
        state.add( sequence);
      }
      bul.setState(0 , true);
      ghost.addGhost(bul);
    }

    public override void update()
    {
      base.update();
      isFinished = true; 
    }
  }

  public class CreateChain:enemy.action.Action
  {
    public enum Pattern
    {
      Horizontal,
      Vertial,
      All,
    }

    Pattern pattern { get; set; }

    public CreateChain(Pattern pattern)
    {
      this.pattern = pattern;
    }

    public override void start()
    {
      base.start();
      // All creates both the horizontal chain (index 0) and the vertical one (index 1).
      switch(pattern)
      {
        case Pattern.Horizontal:
          createBullet(0);
          break;
        case Pattern.Vertial:
          createBullet(1);
          break;
        case Pattern.All:
          createBullet(0);
          createBullet(1);
          break;
      }
      isFinished = true;
    }

    void createBullet(int index)
    {
      EnemyGhostKing ghost = (EnemyGhostKing)cachedEnemy;
      Bullet bullet = ghost.chainPool.request<Bullet>(GameManager.objectPoolParent);

      bullet.transform.localScale = Vector3.one;
      bullet.cachedSprite.color = new Color(0,0,0,0);
      bullet.level = cachedEnemy.level;
      // Chains are added to ghost.chains in creation order.
      ghost.chains.Add(bullet);
      // Both chains sit at the origin; index 1 is turned a quarter turn (π/2) in both rotation and
      // direction.
      switch(index)
      {
        case 0:
          bullet.position = new Vector3(0 , 0 , 0f);
          bullet.rotationZ = 0f;
          bullet.moveDirection = 0f;
          break;
        case 1:
          bullet.position = new Vector3(0 , 0 , 0f);
          bullet.rotationZ = Mathf.PI * 0.5f;
          bullet.moveDirection =  (float)(Mathf.PI * 0.5f);
          break;
      }

      State state = bullet.createCustomState();
      if(state != null)
      {
        Tweener tweener = bullet.cachedSprite.DOColor(Color.white , 90f);
        Tweener tweener1 = bullet.transform.DOScaleY(0f , 60f);
        // Fade in over 90, enable chain-attack collision, hold 120, then shrink Y to 0 over 60 and
        // Kill.
        Sequence sequence = new Sequence()
        .add(new TweenAction(tweener))
        .add(new RequestCollision((int )CollisionManager.Group.ChainAttack){always = true})
        .add(new Timer(120f) , true)

        .add(new TweenAction(tweener1))
        .add(new bullet.action.Kill());
        
        state.add(sequence)
        .add(new RequestEffect(0 , false))
        .add(new RequestEffect(1 , false));
        
      }
      bullet.setState(0 , true);
    }
  }
}
