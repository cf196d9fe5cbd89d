namespace RenroFen
{
    /// <summary>
    /// A shutdown notice changes nothing; the device stays in the list until it is removed.
    /// </summary>
    public enum DeviceShutdownType
    {
        Unknown,
        User,       // User initiated
        Timeout,    // timeout
        Battery,    // dead battery
        Charging,   // plugged in
        ModeChange, // changing to another mode
    }
}
