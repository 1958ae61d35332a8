/*
 * Builds a bouncing enemy whose only state, Wait, loops forever with an always-on collision
 * request. It starts moving at a fixed angle and skips the usual damage state. On each hit it
 * points moveDirection from the attacker's center of gravity through its own, then restarts Wait.
 */
using app.boundsphere.action;
using app.gamemodel.action;
using UnityEngine;

namespace app
{
    public class EnemyBoundSphere : Enemy
    {
        protected override void Awake()
        {
            base.Awake();

            createStateList<State>(-1);

            createState((int)State.Wait)
                .add(new RequestCollision(1) { always = true })
                .add(new Loop());
        }

        protected override void start()
        {
            base.start();

            moveDirection = 0.7853982f;
        }

        void waitSetup()
        {

        }

        protected override void setDamageState()
        {
        }


        protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID)
        {
            base.onDamageHit(data, owner, partsID);
            moveDirection = (cog - owner.cog).radZ();
            setState(State.Wait, true);
        }
    }
}
