using System;
using MelneLor.GameStateManagement;

namespace Tanks2WP8.Screens
{
    /// <summary>
    /// Builds screens by reflection from their type.
    /// </summary>
    public class ScreenFactory : IScreenFactory
    {
        ///<summary>
        ///Creates a screen object of the specified type.
        ///</summary>
        public GameScreen CreateScreen(Type screenType)
        {
            // Needs a public parameterless constructor, or CreateInstance throws. A type that is
            // not a GameScreen yields null through the as cast rather than an exception.
            return Activator.CreateInstance(screenType) as GameScreen;
        }
    }
}
