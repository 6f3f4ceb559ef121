namespace TARS_Config
{
    /// <summary>
    /// What GameInstall.findTARS found of the TARS files in a simulator install.
    /// </summary>
    public enum InstallState
    {
        OK,
        differentVersion,
        corrupted
    }
}
