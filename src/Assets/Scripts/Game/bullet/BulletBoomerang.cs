/*
 * Boomerang bullet whose single Loop state spins the sprite every frame, moves it with Boomerang
 * using the parameter asset's Duration and MoveSpeed, and requests the attack collider every
 * frame. It kills the bullet when the state finishes. Each hit adds elemental and steal effects
 * through applySkill and charges the owner's MP on top of the base damage. The wall check is on.
 */
using app.bullet.boomerang.action;
using app.gamemodel.action;
using UnityEngine;

namespace app.bullet
{
    public class BulletBoomerang : Bullet
    {
        private enum State
        {
            Loop,
        }

        protected override void Awake()
        {
            base.Awake();

            this.createStateList<State>();

            var s = createState((int)State.Loop)
                .add(new GeneralEvent() { onUpdate = rotate, always = true })
                .add(new Boomerang(Parameter.Duration, Parameter.MoveSpeed))
                ;
            s
                .add(new RequestCollision(Parameter.CollisionID){ always = true })
                .addThinkFinishedEvent( kill)
                ;

            checkWallHit = true;
        }

        protected override void onAttackHit(CollisionContoller.DamageData damage, CollisionData collision, GameModel model)
        {
            base.onAttackHit(damage, collision, model);

            applySkill(damage);
            chargeMP(collision);
        }

        private float angleZ { get; set; }



        /// <summary>
        /// angleZ grows by RotateSpeed per unit of deltaTime and is reset to 0 on each launch.
        /// </summary>
        private void rotate()
        {
            angleZ += deltaTime * Parameter.RotateSpeed;
            rotationZ = angleZ;
        }

        protected override void start()
        {
            base.start();

            this.setState(State.Loop, true);
            angleZ = 0;
        }

        [SerializeField]
        BulletBoomerangParameterResource Parameter;
    }

}
