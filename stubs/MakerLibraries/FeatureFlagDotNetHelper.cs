// Stand-in for the maker's FeatureFlagDotNetHelper library. The real one reads flag values from a
// feature-flag service; this one reads the SENTRY_CRASH_REPORTING_ENABLED environment variable.
using System;

namespace FeatureFlagDotNetHelper
{
    public class FeatureFlagDotNetHelper
    {
        private static readonly FeatureFlagDotNetHelper featureFlagHelper = new FeatureFlagDotNetHelper();

        private bool sentryCrashReportingEnabled;

        public static FeatureFlagDotNetHelper GetFeatureFlagHelper()
        {
            return featureFlagHelper;
        }

        public void Init(string key)
        {
            sentryCrashReportingEnabled = string.Equals(Environment.GetEnvironmentVariable("SENTRY_CRASH_REPORTING_ENABLED"), "true", StringComparison.OrdinalIgnoreCase);
        }

        public bool isSentryCrashReportingEnabled()
        {
            return sentryCrashReportingEnabled;
        }
    }
}
