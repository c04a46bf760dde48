namespace Tanks2Engine.Utilities
{
    /// <summary>
    /// The app-wide ILogger; the platform sets Instance at start.
    /// </summary>
    public static class Logger
    {
        public static ILogger Instance { get; set; }
    }
}
