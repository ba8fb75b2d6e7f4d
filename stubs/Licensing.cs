// Stand-in for the Aspose licences and version numbers. Every SetLicense refuses, as Aspose does for a
// licence that it cannot find, so the program's licence activation stays in force; only a test may
// open it, by calling LicenseStandIn.OpenForTest first.
using System;

namespace Aspose
{
    public static class LicenseStandIn
    {
        static bool openedByTest;

        /// <summary>For tests only: lets every later SetLicense pass, so tests run behind the check.</summary>
        public static void OpenForTest() { openedByTest = true; }

        internal static void SetLicense(string licenseName)
        {
            if (!openedByTest)
                throw new InvalidOperationException("Cannot find license '" + licenseName + "'.");
        }

        internal static string Version { get { return typeof(LicenseStandIn).Assembly.GetName().Version.ToString(); } }
    }
}

namespace Aspose.Cells { public class License { public void SetLicense(string licenseName) { LicenseStandIn.SetLicense(licenseName); } } }
namespace Aspose.Pdf { public class License { public void SetLicense(string licenseName) { LicenseStandIn.SetLicense(licenseName); } } }
namespace Aspose.Words
{
    public class License { public void SetLicense(string licenseName) { LicenseStandIn.SetLicense(licenseName); } }
    public static class BuildVersionInfo { public static string Version { get { return LicenseStandIn.Version; } } }
}
namespace Aspose.Slides
{
    public class License { public void SetLicense(string licenseName) { LicenseStandIn.SetLicense(licenseName); } }
    public static class BuildVersionInfo { public static string FileVersion { get { return LicenseStandIn.Version; } } }
}
namespace Aspose.Imaging
{
    public class License { public void SetLicense(string licenseName) { LicenseStandIn.SetLicense(licenseName); } }
    public static class BuildVersionInfo { public static string FileVersion { get { return LicenseStandIn.Version; } } }
}
