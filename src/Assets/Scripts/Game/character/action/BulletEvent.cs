/*
 * Event that spawns bullet bulletID from the owner, rotated by rotationZ. With a parent set,
 * position is treated as local to it and converted through its localToWorldMatrix; otherwise
 * position is used as given.
 */
using UnityEngine;
using app.gamemodel.action;
using app.gamemodel;

namespace app.character.action
{
    public class BulletEvent : EventData
    {
        public Transform parent { get; set; }
        public Vector3 position { get; set; }
        public int bulletID { get; set; }
        public float rotationZ { get; set; }
        public override void execute(GameModel owner)
        {
            if ( parent != null)
            {
                owner.requestBullet(bulletID, parent.localToWorldMatrix.MultiplyPoint(position), rotationZ);
            }
            else
            {
                owner.requestBullet(bulletID, position, rotationZ);
            }
        }
    }

}
