/*
 * Six named easing choices, declared as plain values with no curve logic.
 */
namespace MelneLor.Animations
{
    public enum EaseFunction
    {
        Lerp,
        SmoothStep,
        Bounce,
        Elastic,
        Exponential,
        Back
    }
}
