namespace BelnoBex.Utils
{
    /// <summary>
    /// An error of the XML log, posted as a custom state data message
    /// </summary>
    public class CustomMessage
    {
        public string code;
        public string message;
    }
}
