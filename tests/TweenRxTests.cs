// Tests of the DOTween, UniRx and UniTask stand-ins: they advance on engine frames and act for real.
using System;
using DG.Tweening;
using UniRx;
using UniRx.Async;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class TweenRxTests
{
    public TweenRxTests() { Engine.reset(); }

    static void frames(int n) { for (int i = 0; i < n; i++) Engine.step(); }

    [Fact]
    public void TweenMovesItsTargetAndCompletesInFrames()
    {
        var go = new GameObject("t");
        bool done = false;
        go.transform.DOLocalMoveY(30f, 12f).SetEase(Ease.Linear).OnComplete(() => done = true);   // durations are frames
        frames(6);
        Assert.Equal(15f, go.transform.localPosition.y, 3);
        frames(6);
        Assert.True(done);
        Assert.Equal(30f, go.transform.localPosition.y, 3);
    }

    [Fact]
    public void LoopingSequenceRestartsAndStopsWhenTargetIsDestroyed()
    {
        var go = new GameObject("s");
        int calls = 0;
        DOTween.Sequence().Append(go.transform.DOLocalMoveX(4f, 4f).SetEase(Ease.Linear)).AppendCallback(() => calls++).SetLoops(-1);
        frames(6);
        Assert.Equal(1, calls);
        Assert.Equal(2f, go.transform.localPosition.x, 3);
        UnityEngine.Object.Destroy(go);
        frames(10);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void ObservablesTickOnFramesAndAddToDisposes()
    {
        var go = new GameObject("o");
        int value = 1, seen = 0, timer = 0;
        go.ObserveEveryValueChanged(_ => value).Subscribe(v => seen = v).AddTo(go);
        Observable.Timer(TimeSpan.FromSeconds(0.5)).Subscribe(_ => timer = Time.frameCount);
        Assert.Equal(1, seen);
        value = 2; frames(1);
        Assert.Equal(2, seen);
        UnityEngine.Object.Destroy(go); frames(1);
        value = 3; frames(40);
        Assert.Equal(2, seen);
        Assert.Equal(30, timer);
    }

    static async UniTask<int> twiceLater(int v) { await UniTask.DelayFrame(3); return v * 2; }

    [Fact]
    public void UniTaskResumesOnEngineFrames()
    {
        var task = twiceLater(21);
        frames(2);
        Assert.False(task.IsCompleted);
        frames(2);
        Assert.True(task.IsCompleted);
        Assert.Equal(42, task.GetAwaiter().GetResult());
    }
}
