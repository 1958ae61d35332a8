/*
 * Switches its GameObject off on the first frame when none of the listed particle systems is
 * playing.
 */
using UnityEngine;

namespace app
{
    public class AutoDeactivator : MonoBehaviour
    {
        [SerializeField] private ParticleSystem[] Particles = default;

        private void Update()
        {
            // Despite its name, hasPlaying ends true only when no system plays, and an empty array
            // deactivates at once.
            var hasPlaying = true;
            foreach (var p in Particles)
            {
                if (p.isPlaying)
                {
                    hasPlaying = false;
                    break;
                }
            }

            if (hasPlaying)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
