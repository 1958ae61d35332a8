// Stand-in helper (no Unity counterpart): advances the time of Animators, ParticleSystems and AudioSources
// once a frame, hooked on Engine.onUpdate.
using System.Collections.Generic;

namespace UnityEngine
{
    internal interface IModuleClock
    {
        /// <summary>Advance by dt; false when it needs no more frames (destroyed or finished).</summary>
        bool tick(float dt);
    }

    internal static class ModuleClock
    {
        static readonly List<IModuleClock> items = new List<IModuleClock>();
        static readonly HashSet<IModuleClock> set = new HashSet<IModuleClock>(ReferenceEqualityComparer.Instance);

        /// <summary>Ticks the item from now on; true when it was not ticked yet.</summary>
        internal static bool add(IModuleClock item)
        {
            if (!set.Add(item)) return false;
            items.Add(item);
            Engine.onUpdate -= tick;    // Engine.reset clears the events: subscribe again
            Engine.onUpdate += tick;
            return true;
        }

        static void tick()
        {
            var dt = Time.deltaTime;
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var item = items[i];
                if ((item as Object) == null || !item.tick(dt)) { items.RemoveAt(i); set.Remove(item); }
            }
        }
    }
}
