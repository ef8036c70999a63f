namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// Payload of ApplicationEvent.ApplicationErrorRaised: the error and what it carries (a
    /// message, a Vuforia state, ...).
    /// </summary>
    public sealed class ErrorContext
    {
        public ErrorContext(ApplicationError error)
            : this(error, null)
        {
        }

        public ErrorContext(ApplicationError error, object data)
        {
            Error = error;
            Data = data;
        }

        public ApplicationError Error { get; private set; }

        public object Data { get; private set; }
    }
}
