// Stand-in for UniRx.Triggers: src/ imports the namespace (`using UniRx.Triggers;`) but calls none of its
// trigger extensions, so it only holds this empty class.
namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions { }
}
