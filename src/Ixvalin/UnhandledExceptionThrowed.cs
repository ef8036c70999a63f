namespace IxvaLin
{
    /// <summary>
    /// Handles an exception that reached the log: its message and stack trace.
    /// </summary>
    public delegate void UnhandledExceptionThrowed(string condition, string stackTrace);
}
