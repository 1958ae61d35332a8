/*
 * Named float weight constants, from Default up to float.MaxValue, plus a negative NoPush value.
 */
namespace app
{
    public class WeightTable
    {
        public const float Default = 100;
        public const float Player = 200;
        public const float EnemyAttack = 400;
        public const float Damage = 10000; // 画面外から飛んでくるような攻撃などはおされないようにする
        public const float Max = float.MaxValue;
        public const float NoPush = -1;
    }
}
