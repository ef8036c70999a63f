namespace IxvaLin.App.Event
{
    /// <summary>
    /// When a listener listens: Self while its object is enabled, Global from Start until it is destroyed,
    /// OneTime like Global but only for the first matching event.
    /// </summary>
    public enum EventListenOptions
    {
        Self,
        Global,
        OneTime
    }
}
