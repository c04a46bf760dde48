/*
 * One tutorial step: the screen starts it once, advances when IsDone turns true, and exits on
 * ShouldSkip.
 */
using Microsoft.Xna.Framework;

namespace Tanks2WP8.Tutorial
{
    public abstract class ScriptAction
    {
        public bool IsDone { get; protected set; }
        public bool ShouldSkip { get; protected set; }

        public abstract void StartAction(IScriptContext context);

        public virtual void Update(GameTime gameTime)
        {
        }
    }
}
