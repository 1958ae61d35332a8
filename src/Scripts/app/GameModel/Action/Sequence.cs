/*
 * Runs child actions in order. A child added with isParallel joins the group of the child before
 * it: the group starts together, updates together, and once every member is finished the whole
 * group is ended and the next group starts. For example, add(A).add(B, true).add(C) runs A and B
 * together, then C. The sequence finishes when the list is used up. If the current group is the
 * last one and its final member is always, the sequence instead marks itself finished and always
 * so it keeps being updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;

namespace app.gamemodel.action
{
    /// <summary>
    /// Actionを複数持っていて、シーケンシャルに実行。
    /// </summary>
    class Sequence : Action
    {
        List<Action> actionList { get; set; } = new List<Action>();
        int index { get; set; }

        public Sequence add(Action a, bool isParallel = false)
        {
            actionList.Add(a);
            // The flag on the first child has no effect, since starting and ending always include
            // the child at index.
            a.isParallel = isParallel;
            return this;
        }

        public Sequence addAwaiter(Func<bool> awaiter, bool isParallel = false)
        {
            var a = new Funk(awaiter);
            actionList.Add(a);
            a.isParallel = isParallel;
            return this;
        }

        public Sequence add(Tween tween, bool isParallel = false)
        {
            return add(new TweenAction(tween), isParallel);
        }

        public Sequence add(System.Action a, bool isParallel = false, bool isAlways = false)
        {
            if (isAlways)
            {
                // With isAlways the delegate runs on every update through onUpdate. Otherwise it
                // runs once at start.
                return add(new GeneralEvent { onUpdate = a, noWaitFinish = true, always = true }, isParallel);
            }
            return add(new GeneralEvent { onStart = a, noWaitFinish = true }, isParallel);
        }

        public Sequence wait(float timer, bool isParallel = false)
        {
            return add(new Timer(timer), isParallel);
        }

        public override void start()
        {
            base.start();
            index = 0;
            startAction();
        }

        void startAction()
        {
            // With no children nothing is started.
            if (actionList.Count == 0)
            {
                return;
            }

            var i = 0;
            do
            {
                // Each child gets the game model just before its own start.
                actionList[index + i].cachedGameModel = cachedGameModel;
                actionList[index + i].start();
                i++;
            } while (index + i < actionList.Count && actionList[index + i].isParallel);
        }

        public override void update()
        {
            base.update();

            int i = 0;
            var cur = actionList[index];
            bool isFin = true;

            do
            {
                // Finished children are skipped unless marked always.
                if (!cur.isFinished || cur.always)
                {
                    cur.update();
                }

                if (!cur.isFinished)
                {
                    isFin = false;
                }
                i++;
                if (i + index >= actionList.Count)
                {
                    break;
                }
                cur = actionList[i + index];
            } while (cur.isParallel);

            if (isFin)
            {
                bool isEnd = true;
                // isEnd stays true only when every child after index is parallel and the last
                // child is always, meaning the current group is the last and never completes on
                // its own.
                for (int it = index; it < actionList.Count; it++)
                {
                    if (it == actionList.Count - 1) // last
                    {
                        if (actionList[it].always)
                        {
                            break;
                        }
                        else
                        {
                            isEnd = false;
                            break;
                        }
                    }
                    else if (!actionList[it + 1].isParallel)
                    {
                        isEnd = false;
                        break;
                    }
                }
                if (isEnd)
                {
                    isFinished = true;
                    always = true;
                    return;
                }

                // 一つ終了させて、次に移る
                do
                {
                    // end is called on every member of the finished group, including always ones,
                    // before moving to the next group.
                    actionList[index].end();
                    index++;
                } while (index < actionList.Count && actionList[index].isParallel);

                if (index >= actionList.Count)
                {
                    isFinished = true;
                }
                else
                {
                    startAction();
                }
            }
        }
    }

    /// <summary>
    /// ずっと回っているActionを入れただけ。
    /// </summary>
    public class Endless : Action
    {
    }
}
