/*
 * A game model whose centre-of-gravity offset is 16 units. It requests collider 0 every frame
 * while a collision controller is cached.
 */
using UnityEngine;

namespace app
{
    public class WormChild : GameModel
    {
        protected override void Awake()
        {
            base.Awake();
            cogOffset = 16.0f;
        }

        protected override void Update()
        {
            base.Update();
            cachedCollisionController?.requestCollider(0);
        }
    }
}
