namespace Rain
{
    /// <summary>
    /// Whether a post that returns nothing else went through.
    /// </summary>
    public class UploadResult
    {
        public bool OK { get; set; }
    }
}
