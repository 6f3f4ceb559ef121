namespace TARS_Config
{
    /// <summary>
    /// How a file on disk compares with its FileSpec.
    /// </summary>
    public enum MatchStatus
    {
        OK,
        fileIncorrect,
        fileNotFound
    }
}
