/*
 * Holds an old and a new version string, both set by the constructor and writable afterward.
 */
namespace UDEI
{
    public class SoftwareVersion
    {
        public string oldVersion { get; set; }
        public string newVersion { get; set; }

        public SoftwareVersion(string currentVerValue, string latestVerValue) {
            this.oldVersion = currentVerValue;
            this.newVersion = latestVerValue;
        }
    }
}
