/*
 * Runs a trap enemy that stays in a single looping Wait state with its collision always requested.
 * Each Update spins the Saw transform by 30 degrees per unit of deltaTime. DamageColliderID is set
 * to -1 before the state list is built.
 */
using UnityEngine;
using app.gamemodel;
using app.manager;
using app.wallrunner.action;
using app.gamemodel.action;

namespace app
{
    public class EnemyWallRunner : Enemy
    {
        [SerializeField]
        private Transform Saw;
        private float rotationZ { get; set; }

        protected override void Awake()
        {
            base.Awake();
            DamageColliderID = -1;
            createStateList<State>(-1);

            createState(State.Wait)
            .add(new RequestCollision(1){always=true})
            .add(new Loop());

            this.isTrap = true;
        }
        protected override void Update()
        {
            base.Update();
            this.rotationZ += this.deltaTime*30;
            this.Saw.localRotation = UnityEngine.Quaternion.Euler(0.0f, 0.0f, this.rotationZ);
        }
    }
}
