// Stand-in for the maker's UtilityDotNet library. The real one reads the installed client's data
// from the Windows registry; this one reads the CWA_* and DisableSend environment variables of this machine.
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
        // True when the value named by key is 1; here the value is the environment variable of that name.
        public bool IsRegistryFlagSet(string path, string key)
        {
            return Environment.GetEnvironmentVariable(key) == "1";
        }
    }
}
