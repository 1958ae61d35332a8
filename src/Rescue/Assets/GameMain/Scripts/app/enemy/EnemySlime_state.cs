/*
 * Declares the static stateHashes array that Awake passes to createStateHash.
 */
namespace app
{
    public partial class EnemySlime
    {


        static int[] stateHashes;

    }
}
