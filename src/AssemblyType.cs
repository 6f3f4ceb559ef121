namespace TARS_Config
{
    /// <summary>
    /// The simulator that an executable's FileSpec belongs to.
    /// </summary>
    public enum AssemblyType
    {
        BlackShark
    }
}
