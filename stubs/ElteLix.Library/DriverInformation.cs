// Stand-in for ElteLix.Library's DriverInformation: the files of an installed printer driver.
namespace ElteLix.Library
{
    public class DriverInformation
    {
        public string Name { get; set; }
        public string DriverPath { get; set; }
        public string DataFile { get; set; }
        public string ConfigFile { get; set; }
    }
}
