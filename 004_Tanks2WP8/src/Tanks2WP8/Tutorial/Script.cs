/*
 * Base type for a script that yields its tutorial steps in order.
 */
using System.Collections.Generic;

namespace Tanks2WP8.Tutorial
{
    public abstract class Script
    {
        public abstract IEnumerable<ScriptAction> GetActions();
    }
}
