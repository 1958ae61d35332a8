/*
 * Declares the static stateHashes array that Awake fills through createStateHash.
 */
namespace app
{
    public partial class EnemySlimeBomb
    {
        static int[] stateHashes;
    }
}
