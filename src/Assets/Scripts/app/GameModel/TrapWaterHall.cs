/*
 * Water jet trap that alternates Wait and Attack states, each timed by Timer(60). On every Attack
 * update, if the player stands in a strip 6 blocks long and 2 blocks wide in front of the trap, it
 * gives the player the Push temp status and sets the player's push vector to the trap's facing.
 * start fixes the facing, the push vector and the sprite once.
 */
using UnityEngine;
using app.manager;
using app.gamemodel.action;

namespace app {
  public class TrapWaterHall : Enemy {
    public enum TAState {
      Wait,
      Damage,
      Attack,
      Return,
    }
    [SerializeField]
    Sprite[] Sprites;

    /// <summary>
    /// Unit vector of the facing angle, (cos, sin), computed once in start.
    /// </summary>
    Vector3 push { get; set; }
    protected override void Awake()
    {
      base.Awake();
      isNoTerrainHit = true;
      DamageColliderID = -1;
      createStateList<TAState>();
      createState((int)TAState.Wait)
        .add(new Timer(60))
        .addThinkFinishedEvent(() => {
          setState(TAState.Attack);
        });

      createState((int)TAState.Attack)
        .addThinkEvent(updateAttack)
        .add(new Timer(60))
        .addThinkFinishedEvent(() => {
          setState(TAState.Wait);
        });
    }

    void updateAttack()
    {
      // Outside the strip nothing is applied on this update.
      if (!isInsideRange()) return;
      var player = GameManager.player;
      player.addTempStatus(Character.CharacterTempStatus.Push);
      player.pushVector = push;
    }

    /// <summary>
    /// For Right the player must have x between the trap and 6 blocks further right and y within 1
    /// block above or below; the other directions mirror this. For example, 3 blocks right and 0.5
    /// up is inside, but 7 blocks right is not. Undef falls to default and is never in range.
    /// </summary>
    bool isInsideRange()
    {
      float x = playerPosition.x;
      float y = playerPosition.y;

      switch (direction)
      {
        case Direction.Left:
          if (x > position.x) return false;
          if (x < position.x - (6f).block()) return false;
          if (y > position.y + (1f).block()) return false;
          if (y < position.y - (1f).block()) return false;
          return true;
        case Direction.Right:
          if (x < position.x) return false;
          if (x > position.x + (6f).block()) return false;
          if (y > position.y + (1f).block()) return false;
          if (y < position.y - (1f).block()) return false;
          return true;
        case Direction.Down:
          if (y > position.y) return false;
          if (y < position.y - (6f).block()) return false;
          if (x > position.x + (1f).block()) return false;
          if (x < position.x - (1f).block()) return false;
          return true;
        case Direction.Up:
          if (y < position.y) return false;
          if (y > position.y + (6f).block()) return false;
          if (x > position.x + (1f).block()) return false;
          if (x < position.x - (1f).block()) return false;
          return true;
        default:
          return false;
      }
    }

    protected override void start()
    {
      base.start();
      // direction must be set first, because push, the sprite index and isInsideRange all read it.
      direction = getDirection();

      var rad = GameModel.direction2rad(direction);
      push = new Vector3(rad.cos(), rad.sin(), 0);
      cachedSprite.sprite = Sprites[(int)direction];
      if(direction == Direction.Left)
      {
        cachedSprite.flipX = true;
      }
      else
      {
        cachedSprite.flipX = false;
      }
    }
  }
}
