namespace Windows.Shared.Service
{
    /// <summary>
    /// Start-type and error-control values for a service.
    /// </summary>
    public enum ServiceBootFlag
    {
        Start,
        SystemStart,
        AutoStart,
        DemandStart,
        Disabled
    }

    public enum ServiceError
    {
        Ignore,
        Normal,
        Severe,
        Critical
    }
}
