namespace app
{
    public partial class EnemyShielder
    {
        public enum ESState
        {
            Wait, // 待機
            Damage, // 被弾
            Run, // 走る
            Attack, // 攻撃
            AttackWait, // 攻撃待機
            Escape, // 脱出
            WaitB, // 待機(防御)
            DamageB, // 被弾(防御)
        }

        /// <summary>
        /// Static, so all shielders share it; createStateHash fills it in Awake.
        /// </summary>
        static int[] stateHashes;

    }
}
