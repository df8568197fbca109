/*
 * Wraps the Sentry SDK for crash reporting: an instance sets up the SDK once, gated by a registry
 * policy and a feature flag, and the static methods then send exceptions, messages and breadcrumbs
 * through the global SentrySdk. InitCrashReporting fills the static branchName and clientId, which
 * later capture calls read to tag events. If init returns early or is never called, those fields
 * keep their defaults. The flush methods give queued events up to five seconds to send.
 */
using Sentry;
using System;
using UtilityDotNet;
using System.Reflection;
using System.Net;
using FeatureFlagDotNetHelper;
using System.Collections.Generic;

namespace SentryCrashReportingHelper
{
    public class SentryCrashReporting
    {
        /// <summary>
        /// Registry key and value name read by IsSentryFlagDisabled; when this policy flag is set,
        /// reporting stays off whatever the feature flag says.
        /// </summary>
        private const string disableThirdPartyRegPath = @"SOFTWARE\Policies\Obrotro\ICA Client\Compliance\Disable3rdPartyData";

        private const string disableThirdPartyKey = "DisableSend";


        private const string productionEnvironment = "Production";

        private const string masterEnvironment = "Master";

        private const string developmentEnvironment = "Development";

        // Feature flag helper
        public static FeatureFlagDotNetHelper.FeatureFlagDotNetHelper ldFeatureFlagHelper = FeatureFlagDotNetHelper.FeatureFlagDotNetHelper.GetFeatureFlagHelper();

        private UtilityDotNet.CWAHelper cwaHelper;

        private UtilityDotNet.RegistryServices registryServices;

        /// <summary>
        /// Handle returned by SentrySdk.Init; stays null when the policy or flag disables
        /// reporting.
        /// </summary>
        private IDisposable sentrySDK = null;


        /// <summary>
        /// Static so the capture methods can tag events with it; filled by CheckIfInternalData
        /// during init.
        /// </summary>
        private static string branchName = string.Empty;

        /// <summary>
        /// Null until InitCrashReporting gets past the disable check and reads the client id.
        /// </summary>
        private static string clientId = null;
        
        public SentryCrashReporting()
        {
            this.cwaHelper = new CWAHelper();
            this.registryServices = new RegistryServices();
        }

        //This init method should be called from program.cs Main method

        public void InitCrashReporting(string dsn = "https://examplePublicKey@o0.ingest.sentry.io/0", string processName = "Default")
        {
            // The helper is initialized before IsSentryFlagDisabled asks it whether crash
            // reporting is enabled.
            ldFeatureFlagHelper.Init("");

            // Returning here leaves the SDK uninitialized and branchName and clientId at their
            // defaults.
            if (IsSentryFlagDisabled())
            {
                return;
            }

            sentrySDK = SentrySdk.Init(options =>
            {
                /*****************WINDOWS PROXY START*******************/
                //Next line adds proxy URL to HttpProxy Optionlist.
                options.HttpProxy = WebRequest.GetSystemWebProxy();
                /*****************WINDOWS PROXY END*********************/

                // A Sentry Data Source Name (DSN) is required.
                // See https://docs.sentry.io/product/sentry-basics/dsn-explainer/
                options.Dsn = dsn;

                // Release setup
                options.Release = cwaHelper.GetAppVersionForWindows();
                // Falls back to the installer version when the app version is null or empty.
                if (string.IsNullOrEmpty(options.Release))
                    options.Release = cwaHelper.GetInstallerVersion();

                // Enable automatic session tracking
                options.AutoSessionTracking = true;

                cwaHelper.CheckIfInternalData(ref branchName);
                // Matching is case-sensitive and ordered, so "feature/master-sync" gives
                // Development and "Master" with a capital letter gives Production.
                if (branchName.Contains("feature") || branchName.Contains("bugfix"))
                {
                    options.Environment = developmentEnvironment;
                }
                else if (branchName.Contains("master"))
                {
                    options.Environment = masterEnvironment;
                }
                else
                {
                    options.Environment = productionEnvironment;
                }

                // This option is recommended to attach stacktraces.
                options.AttachStacktrace = true;

                // Lets pending events up to ten seconds to send when the SDK shuts down.
                options.ShutdownTimeout = TimeSpan.FromSeconds(10);
            });

            clientId = cwaHelper.GetClientIdForWindows();

            SentrySdk.ConfigureScope(scope =>
            {
                // Uses processName only when there is no managed entry assembly.
                scope.SetTag("process", Assembly.GetEntryAssembly()?.GetName().Name ?? processName);
                scope.SetTag("branch", branchName);
                scope.User = new SentryUser { Id = clientId };
            });
        }

        /// <summary>
        /// Returns true when reporting must be off: the policy value is set, or the feature flag
        /// does not report crash reporting as enabled.
        /// </summary>
        public bool IsSentryFlagDisabled()
        {
            // The third-party data disable policy turns reporting off, whatever the flag says.
            bool value = registryServices.IsRegistryFlagSet(disableThirdPartyRegPath, disableThirdPartyKey);

            if (!value)
            {
               value = !ldFeatureFlagHelper.isSentryCrashReportingEnabled();
            }
            
            return value;
        }
        
        public static void CaptureException(Exception e)
        {
            SentrySdk.CaptureException(e);
        }

        public static void CaptureMessage(string msg)
        {
            SentrySdk.CaptureMessage(msg, SentryLevel.Info);
        }
        
        public enum BreadcrumbLevel
        {
            /// <summary>
            /// Values are cast by number to Sentry.BreadcrumbLevel in AddBreadCrumb, so each must
            /// equal the matching Sentry level's number.
            /// </summary>
            Debug = -1,
            Info = 0,
            Warning = 1,
            Error = 2,
            Critical = 3,
        }

        public static void AddBreadCrumb(string msg, string cat, BreadcrumbLevel lvl)
        {
            SentrySdk.AddBreadcrumb(msg, cat, null, null, (Sentry.BreadcrumbLevel) lvl);
        }

        public static void CaptureExceptionWithScope(Exception ex, string exdetail)
        {
            SentrySdk.CaptureException(ex, scope =>
            {
                // Adding extra data.
                scope.SetExtra("Message", exdetail);
                // Unlike init there is no processName fallback, so this tag may be null.
                scope.SetTag("process", Assembly.GetEntryAssembly()?.GetName().Name);
                // "Not found" marks events captured when init did not set a branch.
                scope.SetTag("branch",string.IsNullOrEmpty(branchName)?"Not found":branchName);

                // Only attaches a user when init has read a client id.
                if (!string.IsNullOrEmpty(clientId)) {
                    scope.User = new SentryUser { Id = clientId };
                }
            });
        }

        public static void CaptureExceptionWithScopeAndCustomTags(Exception ex, Dictionary<string, string> exceptionTags)
        {
            SentrySdk.CaptureException(ex, scope =>
            {
                // A null dictionary sends the exception with no custom tags.
                if (exceptionTags != null)
                {
                    foreach (KeyValuePair<string, string> entry in exceptionTags)
                    {
                        // Null or empty values are tagged "Null"; other values are trimmed, so " x
                        // " becomes "x", while keys are used as given.
                        scope.SetTag(entry.Key, string.IsNullOrEmpty(entry.Value) ? "Null" : entry.Value.Trim());
                    }
                }
            });
        }

        public static async System.Threading.Tasks.Task FlushAsync()
        {
            // Waits at most five seconds for queued events to send.
            await SentrySdk.FlushAsync(TimeSpan.FromSeconds(5));
        }

        public static void Flush()
        {
            SentrySdk.Flush(TimeSpan.FromSeconds(5));
        }
    }
}
