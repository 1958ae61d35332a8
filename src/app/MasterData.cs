/*
 * Holds a single integer seed value as a settable property.
 */
namespace app {
	public class MasterData {
		public int seed { get; set; }
	}
}
