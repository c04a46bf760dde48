/*
 * Contract that builds a GameScreen from a runtime Type; Tanks2Game registers one as a service.
 */
using System;

namespace MelneLor.GameStateManagement
{
    public interface IScreenFactory
    {
        GameScreen CreateScreen(Type screenType);
    }
}
