/*
 * Each frame computes a value from 0 to 1 from the player's XY distance to this object. It reaches
 * 1 at five blocks.
 */
using UnityEngine;

namespace app
{
    public class VolumeController : MonoBehaviour
    {
        private Player player { get; set; }

        private void Start()
        {
            player = manager.GameManager.player;
        }

        // Update is called once per frame
        void Update()
        {
            var d = player.position.lengthXY(transform.position);
            // At half of block(5) distance vol is 0.5, and beyond that distance it stays at 1.
            var vol = Mathf.Min(d / Extentions.block(5.0f), 1.0f);
        }
    }
}
