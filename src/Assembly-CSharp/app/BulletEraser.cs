/*
 * Registers itself as GameManager's bulletEraser while enabled and clears that slot when disabled.
 * In Awake, Radius is converted with block() and also squared.
 */
using app.manager;
using UnityEngine;

namespace app
{
    public class BulletEraser : MonoBehaviour
    {
        public float radius { get; private set; }

        public float radiusSQ { get; private set; }

        public bool broken { get; set; }

        [SerializeField]
        private float Radius = 2f;

        private void Awake()
        {
            this.radius = Radius.block();
            this.radiusSQ = this.radius.sq();
        }

        private void OnEnable()
        {
            if (GameManager.Instance != null)
            {
                GameManager.Instance.bulletEraser = this;
            }
        }

        private void OnDisable()
        {
            // Clears the slot unconditionally, even if another eraser registered after this one.
            if (GameManager.Instance != null)
            {
                GameManager.Instance.bulletEraser = null;
            }
        }
    }
}
