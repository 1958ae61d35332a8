/*
 * Bullet subclass that registers itself with EnemyManager on start and releases itself on dispose
 * or on destruction.
 */
using app.manager;
using UnityEngine;

namespace app
{
    public abstract class Gimmick : bullet.Bullet
    {
        /// <summary>
        /// Keeps registration to one at a time: start registers only when not registered, and
        /// dispose or OnDestroy release only when registered, so OnDestroy after dispose does not
        /// release twice.
        /// </summary>
        private bool isRegistered
        {
            get;
            set;
        } = false;

        protected override void start()
        {
            base.start();

            if (!isRegistered)
            {
                Singleton<EnemyManager>.Instance?.registerGimmick(this);
                isRegistered = true;
            }
        }

        public override bool dispose()
        {
            if (isRegistered)
            {
                Singleton<EnemyManager>.Instance?.releaseGimmick(this);
                isRegistered = false;
            }

            return base.dispose();
        }

        protected override void OnDestroy()
        {
            if (isRegistered)
            {
                Singleton<EnemyManager>.Instance?.releaseGimmick(this);
                isRegistered = false;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Starts at -1 until a caller assigns a level.
        /// </summary>
        public int customLevel
        {
            get;
            set;
        } = -1;
    }
}
