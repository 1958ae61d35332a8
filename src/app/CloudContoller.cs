/*
 * Drifts a background object diagonally using event-timed deltas. Awake takes the scene position
 * as the start, and each Update adds 0.5 per unit of delta to x and 0.25 to y. Once x reaches ToX,
 * setup moves the object back to FromX at a random height between RndY0 and RndY1.
 */
using app.manager;
using UnityEngine;

namespace app
{
    public class CloudContoller : MonoBehaviour
    {
        [SerializeField]
        private float RndY0 = -500f;

        [SerializeField]
        private float RndY1 = 500f;

        [SerializeField]
        private float FromX = 0f;

        [SerializeField]
        private float ToX = 0f;

        private Vector3 position;

        private void Awake()
        {
            position = this.transform.position;
        }

        private void setup()
        {
            this.position.x = FromX;
            this.position.y = UnityEngine.Random.Range(RndY0, RndY1);
        }

        private void Update()
        {
            var delta = DeltaTimeController.getDeltaTime(DeltaTimeController.Type.Event);
            this.position.x += 0.5f * delta;
            this.position.y += 0.25f * delta;

            if (this.position.x >= ToX)
            {
                this.setup();
            }

            this.transform.position = position;
        }
    }
}
