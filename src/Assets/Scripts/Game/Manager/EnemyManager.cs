/*
 * Tracks live characters in linked lists. Every registered Character goes into characterWorks, and
 * those that are an Enemy also go into enemyWorks. Gimmick bullets are kept in a separate list.
 * Each LateUpdate calls swapStatus on every registered character. The last enemy hit and its HP
 * are exposed as settable properties.
 */
using System.Collections.Generic;
using app.bullet;

namespace app.manager
{
    public class EnemyManager : Singleton<EnemyManager>
    {
        /// <summary>
        /// None is 0, and Max comes after the last real category, so its value equals the number of
        /// entries before it, None included.
        /// </summary>
        public enum EnemyCategory
        {
            None,
            Slime,
            SlimeBomb,
            Goblin,
            GoblinShielder,
            GoblinBommer,
            GoblinWarrior,
            Bat,
            MonoHornRabbit,
            Plant,
            Ogre,
            Zombie,
            Ghost,
            GhostHorse,
            RuinGuarder,
            Frog,
            Tree,
            JerryFish,
            Shell,
            Golem,
            Knight,
            KnightSpear,
            Wizard,
            LavaAnimal,
            Crystal,
            Drake,
            Fish,
            Anemone,
            Bird,
            CaveBoss,
            ForestBoss,
            SwampBoss,
            RuinBoss,
            SeaBoss,
            VolcanoBoss,
            CastleBoss,
            Boar,
            Speeder,
            RoyalKnight,
            Worm,
            TreasureKeeper,
            IceGiant,
            IceGoblin,
            IceGhost,
            IceWarrior,
            SlimeR,
            BatR,
            GoblinWarriorR,
            WizardR,
            BoundSphereR,
            IceWarriorR,
            Angel,
            OldGod,
            ShockWave,
            Max,
        }
        private class Work
        {
            public int num { get; set; }
            public int maxNum { get; set; }
        }
        public LinkedList<Enemy> enemyWorks { get; private set; } = new LinkedList<Enemy>();
        public LinkedList<Bullet> gimmickWorks { get; private set; } = new LinkedList<Bullet>();
        public LinkedList<Character> characterWorks { get; private set; } = new LinkedList<Character>();
        public Character lastHitEnemy { get; set; }
        public float lastHitHP { get; set; }

        void LateUpdate()
        {
            // Enumerating a LinkedList throws InvalidOperationException if the list changes
            // mid-loop. So swapStatus must not register or release characters.
            foreach (var item in characterWorks)
            {
                item.swapStatus();
            }
        }
        public void registerGimmick(Bullet gimmick)
        {
            // Null is ignored, but duplicates are not checked. Registering the same gimmick twice
            // adds two nodes, and one release removes only the first of them.
            if (gimmick == null) return;
            gimmickWorks.AddLast(gimmick);
        }
        public void releaseGimmick(Bullet gimmick)
        {
            if (gimmick == null) return;
            gimmickWorks.Remove(gimmick);
        }
        public void registerCharacter(Character e)
        {
            characterWorks.AddLast(e);

            // Enemy instances go into both lists, so releaseCharacter has to remove them from both
            // to keep the lists consistent.
            var enemy = e as Enemy;
            if (enemy != null)
            {
                enemyWorks.AddLast(enemy);
            }
        }
        public void releaseCharacter( Character e)
        {
            characterWorks.Remove(e);
            // The type test mirrors the one in registerCharacter, so a character leaves enemyWorks
            // exactly when it was added there.
            if(e is Enemy)
            {
                enemyWorks.Remove((Enemy)e);
            }
        }
    }
}
