/*
 * Keeps this object's x position equal to the target's every frame, leaving y and z unchanged.
 */
using UnityEngine;

namespace app
{
    public class WaterReflectController : MonoBehaviour
    {
        public Transform TargetTransform;

        private Transform cachedTransform { get; set; }

        void Start()
        {
            cachedTransform = transform;
        }

        void Update()
        {
            // TargetTransform must be assigned in the inspector. Only x is copied, so this
            // object's y and z stay put.
            var v = cachedTransform.position;
            v.x = TargetTransform.position.x;
            cachedTransform.position = v;
        }
    }
}
