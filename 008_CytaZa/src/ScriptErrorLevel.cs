namespace CytaZa
{
    /// <summary>
    /// Error stops the script; Warning still lets it run.
    /// </summary>
    public enum ScriptErrorLevel
    {
        Error, //Script should not run at all, immediate stop
        Warning //Script can still run, but with some issues
    }
}
