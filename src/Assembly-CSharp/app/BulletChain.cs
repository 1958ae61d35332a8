/*
 * A bullet that builds its state hashes on Awake and enters the Loop state when started.
 */
using DG.Tweening;

namespace app
{
    public class BulletChain : bullet.Bullet
    {
        public enum BAState
        {
            Loop,

            Erase
        }

        /// <summary>
        /// Static, so it is shared by all BulletChain instances.
        /// </summary>
        private static int[] stateHashes = null;

        private Sequence sequence { get; set; }

        protected override void Awake()
        {
            base.Awake();
            this.createStateHash<BAState>(ref stateHashes);
        }

        protected override void start()
        {
            base.start();
            this.setState(BAState.Loop, true);
        }
    }
}
