namespace DraveZa_Library
{
    /// <summary>
    /// The text file helpers stand in BelviLia; this name is the one the library and the program
    /// call them by.
    /// </summary>
    public class FileIO : BelviLia.FileIO
    {
    }
}
