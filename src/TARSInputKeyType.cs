namespace TARS_Config
{
    /// <summary>
    /// The kind of a key in a push-to-talk combination, stored as its number in TARS.ini.
    /// </summary>
    public enum TARSInputKeyType
    {
        /// <summary>A keyboard key, by its scan code.</summary>
        cKEYBOARD = 0,
        /// <summary>A game controller button, numbered from 1.</summary>
        cNORMAL
    }
}
