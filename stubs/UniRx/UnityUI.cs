// Stand-in for UniRx's UI observables (UnityUIComponentExtensions, UnityEventExtensions): a subscription adds
// a listener to the control's UnityEvent and removes it on Dispose. Value observables publish the control's
// current value first, as UniRx does.
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UniRx
{
    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> AsObservable(this UnityEvent unityEvent) => new AnonymousObservable<Unit>(o =>
        {
            UnityAction h = () => o.OnNext(Unit.Default);
            unityEvent.AddListener(h);
            return new ActionDisposable(() => unityEvent.RemoveListener(h));
        });

        static IObservable<T> withCurrent<T>(Func<T> current, UnityEvent<T> unityEvent) => new AnonymousObservable<T>(o =>
        {
            o.OnNext(current());
            UnityAction<T> h = o.OnNext;
            unityEvent.AddListener(h);
            return new ActionDisposable(() => unityEvent.RemoveListener(h));
        });

        public static IObservable<Unit> OnClickAsObservable(this Button button) => button.onClick.AsObservable();
        public static IObservable<bool> OnValueChangedAsObservable(this Toggle toggle) => withCurrent(() => toggle.isOn, toggle.onValueChanged);
        public static IObservable<float> OnValueChangedAsObservable(this Slider slider) => withCurrent(() => slider.value, slider.onValueChanged);
        public static IObservable<int> OnValueChangedAsObservable(this Dropdown dropdown) => withCurrent(() => dropdown.value, dropdown.onValueChanged);
        public static IObservable<string> OnValueChangedAsObservable(this InputField inputField) => withCurrent(() => inputField.text, inputField.onValueChanged);

        public static IDisposable SubscribeToInteractable(this IObservable<bool> source, Selectable selectable)
            => source.Subscribe(x => selectable.interactable = x);
    }
}
