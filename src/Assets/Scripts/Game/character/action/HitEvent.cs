/*
 * Event that requests collider id on the given controller, or on the owner's own collision
 * controller when controller is null.
 */
using UnityEngine;
using app.gamemodel.action;
using app.gamemodel;

namespace app.character.action
{
    public class HitEvent : EventData
    {
        public int id { get; set; }
        public CollisionContoller controller { get; set; }
        public override void execute(GameModel owner)
        {
            if (controller != null)
            {
                controller.requestCollider(id, null);
            }
            else
            {
                owner.cachedCollisionController.requestCollider(id, null);

            }
        }
    }

}
