/*
 * One-shot action that asks BgmManager to play track bgmID, passing false as the second argument,
 * and finishes in start.
 */
using System;
using UnityEngine;
using app.manager;

namespace app.gamemodel.action
{
    /// <summary>
    /// BGM再生
    /// </summary>
    public class RequestBGM : Action
    {
        int bgmID { get; set; }

        public RequestBGM(int bgmID)
        {
            this.bgmID = bgmID;
        }

        public override void start()
        {
            base.start();
            BgmManager.Instance.play(bgmID, false);
            isFinished = true;
        }
    }
}
