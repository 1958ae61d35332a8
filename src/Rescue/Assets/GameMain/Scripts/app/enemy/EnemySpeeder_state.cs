namespace app
{
    public partial class EnemySpeeder
    {
        /// <summary>
        /// The second attack pair repeats the dash, and AttackEnd2 returns to Wait.
        /// </summary>
        public enum ECState
        {
            Wait, // 待機
            Damage, // 被弾
            Run, // 走る
            AttackStart, // 攻撃開始
            Attack, // 攻撃
            Attack2, // 攻撃
            AttackEnd, // 攻撃終わり
            AttackEnd2, // 攻撃終わり
        }
    }
}
