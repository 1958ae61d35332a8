/*
 * Character-side action base; start caches the model as a Character for subclasses, or as null
 * when the model is not one.
 */
using app.gamemodel;
using app.gamemodel.action;

namespace app.character.action
{
    public class Action : gamemodel.action.Action
    {
        protected Character cachedCharacter { get; private set; }

        public override void start()
        {
            base.start();
            cachedCharacter = cachedGameModel as Character;
        }
    }
}
