/*
 * Four screen states; TransitionOn is zero and therefore the default value.
 */
namespace MelneLor.GameStateManagement
{
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden
    }
}
