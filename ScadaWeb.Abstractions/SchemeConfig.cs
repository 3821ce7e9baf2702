namespace Scada.Web.Models
{
    /// <summary>
    /// A scheme view's document.
    /// </summary>
    public class SchemeConfig
    {
        public string Json { get; set; }
    }
}
