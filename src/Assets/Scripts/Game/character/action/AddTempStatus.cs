/*
 * Action that adds a temporary status to the Character on update and marks itself finished. start
 * sets always to !once, so the default leaves always on and once = true turns it off.
 */
using app.gamemodel;
using UnityEngine;

namespace app.character.action
{
    class AddTempStatus : Action
    {
        private Character.CharacterTempStatus tempStatus { get; set; }
        private bool once { get; set; }
        public AddTempStatus(Character.CharacterTempStatus tempStatus, bool once = false)
        {
            this.tempStatus = tempStatus;
            this.once = once;
        }

        public override void start()
        {
            base.start();
            always = !once;
        }

        public override void update()
        {
            base.update();
            cachedCharacter.addTempStatus(tempStatus);
            isFinished = true;
        }
    }
}
