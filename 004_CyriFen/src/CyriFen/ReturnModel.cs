namespace CyriFen
{
    /// <summary>The answer of the sites' script services.</summary>
    public class ReturnModel
    {
        public bool ReturnBool { get; set; }
        public string ReturnStr { get; set; }
    }
}
