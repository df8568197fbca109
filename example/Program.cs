// What a host program's Main does: starts crash reporting with the DSN given, then uses each call once.
using System;
using System.Collections.Generic;
using SentryCrashReportingHelper;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // InitCrashReporting is the one call made on this instance; every call after it is
            // static.
            var crashReporting = new SentryCrashReporting();
            crashReporting.InitCrashReporting(args[0], "Example");
            Console.WriteLine(crashReporting.IsSentryFlagDisabled());

            // The breadcrumb is not sent alone but rides on the next report, here the message
            // below.
            SentryCrashReporting.AddBreadCrumb("Example started", "example", SentryCrashReporting.BreadcrumbLevel.Info);
            SentryCrashReporting.CaptureMessage("Hello from the example");
            try
            {
                throw new InvalidOperationException("Example failure");
            }
            catch (Exception e)
            {
                SentryCrashReporting.CaptureException(e);
            }
            SentryCrashReporting.CaptureExceptionWithScope(new InvalidOperationException("Example failure with detail"), "Example detail");
            // As the tests expect, the empty value is sent as "Null" and " value " is trimmed to
            // "value".
            SentryCrashReporting.CaptureExceptionWithScopeAndCustomTags(new InvalidOperationException("Example failure with tags"), new Dictionary<string, string> { { "empty", "" }, { "spaced", " value " } });
            // Pushes out the reports still queued before Main returns.
            SentryCrashReporting.Flush();
        }
    }
}
