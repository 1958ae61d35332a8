/*
 * Stationary arrow trap that loops forever between a Wait state, timed by Timer(90), and an Attack
 * state that runs a CreateArrow action before returning to Wait. Awake builds both states and sets
 * moveDirection from the inspector setting. start then uses the resulting direction to pick and
 * mirror the sprite and begins the loop in Wait.
 */
using UnityEngine;
using app.manager;
using app.gamemodel.action;

namespace app {
  public class TrapArrow : Enemy {
    public enum TAState {
      Wait,
      Damage,
      Attack,
    }
    public enum Setting {
      Undef,
      Left,
      Right,
      Up,
      Down,
    }

    static int[] stateHashes;
    [SerializeField]
    TrapArrowParameterResource Parameter;
    [SerializeField]
    Setting DirectionSetting;

    protected override void Awake()
    {
      base.Awake();
      isNoTerrainHit = true;
      isTrap = true;
      createStateHash<TAState>(ref stateHashes);
      createState((int)TAState.Wait)
        .add(new Timer(90))
        .addThinkFinishedEvent(() => {
          setState(TAState.Attack);
        });

      var bullet = new Sequence()
        .add(new CreateArrow(), false);

      createState((int)TAState.Attack)
        .add(bullet)
        .addThinkFinishedEvent(() => {
          setState(TAState.Wait);
        });

      // Angles are in radians: Left π, Up π/2, Down −π/2; Right and Undef leave moveDirection as
      // it was.
      switch(DirectionSetting)
      {
        default:
          break;
        case Setting.Left:
          moveDirection = Mathf.PI;
          break;
        case Setting.Up:
          moveDirection = Mathf.PI / 2;
          break;
        case Setting.Down:
          moveDirection = -Mathf.PI / 2;
          break;
      }
    }

    protected override void start()
    {
      base.start();
      var dir = getDirection();
      // Sprites is indexed by the Direction value; Left is additionally flipped horizontally, and
      // every other direction clears the flip.
      cachedSprite.sprite = Parameter.Sprites[(int)dir];
      if (dir == Direction.Left)
      {
        cachedSprite.flipX = true;
      }
      else
      {
        cachedSprite.flipX = false;
      }
      setState(TAState.Wait);
    }
  }
}
