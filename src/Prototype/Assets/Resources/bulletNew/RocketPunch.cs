/*
 * Runs the RocketPunch action in a single Go state, which start selects, and kills the bullet when
 * that state finishes.
 */
using app.gamemodel;
using app.bullet.rocketpunch;
using app.gamemodel.action;

namespace app.bullet
{
    public class BulletRocketPunch : Bullet
    {
        enum State
        {
            Go,
        }

        protected override void Awake()
        {
            base.Awake();
            
            createStateList<State>(-1);
            
            createState((int)State.Go)
                .add(new rocketpunch.action.RocketPunch())
                .addThinkFinishedEvent(kill);
        }
        
        protected override void start()
        {
            base.start();
            setState(State.Go);
        }
    }
}
