namespace IxvaLin.App.Event
{
    /// <summary>
    /// The kind of data an event carries.
    /// </summary>
    public enum EventType
    {
        Void,
        String,
        Boolean,
        Int,
        Float
    }
}
