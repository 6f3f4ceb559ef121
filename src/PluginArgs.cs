namespace TARS_Config
{
    /// <summary>
    /// What the program was started to do: show the window, or install or remove TARS without one.
    /// </summary>
    public enum PluginArgs
    {
        doNothing,
        install,
        remove
    }
}
