/*
 * Stores one version string as both current and latest, wrapped in a SoftwareVersion.
 */
using UDEI;

namespace UdmapTool
{
    public class PackageSoftwareVersion
    {
        public string currentVersion;
        public string latestVersion;
        public SoftwareVersion softwareVersion;
        
        public void PackageVersion(string versionInfo)
        {
            currentVersion = versionInfo;
            latestVersion = versionInfo;
            // Each call replaces the earlier object, whose old and new values are equal.
            softwareVersion = new SoftwareVersion(currentVersion, latestVersion);
        }
    }
}
