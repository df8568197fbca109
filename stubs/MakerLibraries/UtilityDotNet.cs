// Stand-in for the maker's UtilityDotNet library. The real one reads the installed client's data
// from the Windows registry; this one reads the CWA_* environment variables of this machine.
using System;

namespace UtilityDotNet
{
    public class CWAHelper
    {
        public string GetAppVersionForWindows()
        {
            return Environment.GetEnvironmentVariable("CWA_APP_VERSION");
        }

        public string GetInstallerVersion()
        {
            return Environment.GetEnvironmentVariable("CWA_INSTALLER_VERSION");
        }

        public string GetClientIdForWindows()
        {
            return Environment.GetEnvironmentVariable("CWA_CLIENT_ID");
        }

        // Never null: the caller calls Contains on the branch name.
        public void CheckIfInternalData(ref string branchName)
        {
            branchName = Environment.GetEnvironmentVariable("CWA_BRANCH") ?? string.Empty;
        }
    }

    public class RegistryServices
    {
    }
}
