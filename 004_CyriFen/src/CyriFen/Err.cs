namespace CyriFen
{
    /// <summary>The last error caught inside the library.</summary>
    public class Err
    {
        public static string ErrString { get; set; }
    }
}
