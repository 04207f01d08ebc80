namespace FendeNor.Library.Helpers.Models
{
    public class Settings
    {
        public IppProxySettings IppProxy { get; set; } = new IppProxySettings();
    }
}
