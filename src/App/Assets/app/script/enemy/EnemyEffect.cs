/*
 * Holds integer effect indices for enemies. Charge is 0 and Explotion is 1.
 */
namespace app
{
    /// <summary>敵のエフェクト番号（requestEffect の添字）</summary>
    public static class EnemyEffect
    {
        public const int Charge = 0;
        public const int Explotion = 1;
    }
}
