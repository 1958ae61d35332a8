/*
 * Action that turns off terrain collision for the character, with always set in start. end turns
 * collision back on and warps the character to its current position.
 */
using app.gamemodel;
using app.manager;
using UnityEngine;

namespace app.character.action
{
    public class NoTerrainHit : Action
    {
        public override void start()
        {
            base.start();
            cachedCharacter.isNoTerrainHit = true;
            always = true;
        }

        public override void update()
        {
            base.update();
            isFinished = true;
        }

        public override void end()
        {
            cachedCharacter.isNoTerrainHit = false;
            cachedCharacter.warp(cachedGameModel.position);
            base.end();
        }
    }
}
