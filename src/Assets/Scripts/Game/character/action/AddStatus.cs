/*
 * Action that adds the given Character status in start and marks itself finished at once.
 */
using app.gamemodel;
using UnityEngine;

namespace app.character.action
{
    class AddStatus : Action
    {
        private Character.CharacterStatus status { get; set; }

        public AddStatus(Character.CharacterStatus status)
        {
            this.status = status;
        }

        public override void start()
        {
            base.start();
            cachedCharacter.addStatus(status);
            isFinished = true;
        }
    }

}
