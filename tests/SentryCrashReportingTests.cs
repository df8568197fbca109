using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Sentry;
using Xunit;

namespace SentryCrashReportingHelper.Tests
{
    // SentrySdk and the class's fields are static: all tests stay in this class, so they run in turn.
    public class SentryCrashReportingTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        private readonly List<string> envelopes = new List<string>();

        private readonly string dsn;

        public SentryCrashReportingTests()
        {
            // Binding to port 0 lets the OS pick an unused port, which is released right away so
            // HttpListener can take it.
            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            var port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The key "key" and project 1 point the SDK at this listener; the "/" prefix accepts
            // whatever envelope path the SDK posts to.
            dsn = $"http://key@127.0.0.1:{port}/1";
            // Not awaited: the loop runs for the test's life and ends when Dispose closes the
            // listener and GetContextAsync throws.
            Task.Run(Receive);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Receive()
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                using (var reader = new StreamReader(new GZipStream(context.Request.InputStream, CompressionMode.Decompress)))
                {
                    var envelope = reader.ReadToEnd();
                    // Locked because the receiver's thread adds while the test thread reads.
                    lock (envelopes) envelopes.Add(envelope);
                }
                // The post is answered only after its envelope is stored, so once Flush sees the
                // answer the text is already in the list.
                context.Response.Close();
            }
        }

        // Starts reporting as a host program does, with the stand-ins fed through their settings.
        private SentryCrashReporting Init(string branch = "feature/x", string appVersion = "1.0.0", string enabled = "true", string disableSend = null)
        {
            Environment.SetEnvironmentVariable("SENTRY_CRASH_REPORTING_ENABLED", enabled);
            Environment.SetEnvironmentVariable("DisableSend", disableSend);
            Environment.SetEnvironmentVariable("CWA_APP_VERSION", appVersion);
            Environment.SetEnvironmentVariable("CWA_INSTALLER_VERSION", "2.3.0");
            Environment.SetEnvironmentVariable("CWA_BRANCH", branch);
            Environment.SetEnvironmentVariable("CWA_CLIENT_ID", "c-1");
            var crashReporting = new SentryCrashReporting();
            crashReporting.InitCrashReporting(dsn, "Tests");
            return crashReporting;
        }

        private string Sent()
        {
            SentryCrashReporting.Flush();
            // All envelopes are joined so one Contains checks every report sent so far.
            lock (envelopes) return string.Join("\n", envelopes);
        }

        [Fact]
        public void InitCrashReportingSetsReleaseEnvironmentTagsAndUser()
        {
            Assert.False(Init().IsSentryFlagDisabled());
            SentryCrashReporting.CaptureMessage("init");
            var sent = Sent();
            Assert.Contains("\"release\":\"1.0.0\"", sent);
            Assert.Contains("\"environment\":\"Development\"", sent);
            Assert.Contains("\"branch\":\"feature/x\"", sent);
            Assert.Contains("\"process\":\"testhost\"", sent);
            Assert.Contains("\"user\":{\"id\":\"c-1\"}", sent);
        }

        [Theory]
        [InlineData(null, null)]
        [InlineData("true", "1")]
        public void UnsetFlagOrDisablePolicyStartsNoSdk(string enabled, string disableSend)
        {
            // Closes any SDK left running by an earlier test, since SentrySdk is static; otherwise
            // that SDK would still send the message below.
            SentrySdk.Close();
            Assert.True(Init(enabled: enabled, disableSend: disableSend).IsSentryFlagDisabled());
            SentryCrashReporting.CaptureMessage("disabled");
            // An empty string means no envelope reached the listener.
            Assert.Equal("", Sent());
        }

        [Fact]
        public void CaptureExceptionSendsTypeAndMessage()
        {
            Init();
            SentryCrashReporting.CaptureException(new InvalidOperationException("boom"));
            Assert.Contains("\"type\":\"System.InvalidOperationException\",\"value\":\"boom\"", Sent());
        }

        [Fact]
        public void CaptureMessageSendsMessageAtInfoLevel()
        {
            Init();
            SentryCrashReporting.CaptureMessage("hello");
            var sent = Sent();
            Assert.Contains("\"logentry\":{\"message\":\"hello\"}", sent);
            Assert.Contains("\"level\":\"info\"", sent);
        }

        [Fact]
        public void AddBreadCrumbRidesOnTheNextReport()
        {
            Init();
            SentryCrashReporting.AddBreadCrumb("crumb", "cat", SentryCrashReporting.BreadcrumbLevel.Warning);
            SentryCrashReporting.CaptureMessage("after");
            Assert.Contains("\"message\":\"crumb\",\"category\":\"cat\",\"level\":\"warning\"", Sent());
        }

        [Fact]
        public void CaptureExceptionWithScopeSendsDetailAndNotFoundBranch()
        {
            // An empty branch is removed from the environment and reported as "Not found".
            Init(branch: "");
            SentryCrashReporting.CaptureExceptionWithScope(new Exception("scoped"), "detail");
            var sent = Sent();
            Assert.Contains("\"extra\":{\"Message\":\"detail\"}", sent);
            Assert.Contains("\"branch\":\"Not found\"", sent);
        }

        [Fact]
        public void CaptureExceptionWithScopeAndCustomTagsTrimsValuesAndMarksEmptyOnes()
        {
            Init();
            SentryCrashReporting.CaptureExceptionWithScopeAndCustomTags(new Exception("tagged"), new Dictionary<string, string> { { "spaced", " x " }, { "empty", "" } });
            // A null dictionary still sends the exception, as the "untagged" check below shows.
            SentryCrashReporting.CaptureExceptionWithScopeAndCustomTags(new Exception("untagged"), null);
            var sent = Sent();
            Assert.Contains("\"spaced\":\"x\"", sent);
            Assert.Contains("\"empty\":\"Null\"", sent);
            Assert.Contains("\"value\":\"untagged\"", sent);
        }

        [Fact]
        public async Task FlushAsyncSendsWhatIsQueued()
        {
            Init();
            SentryCrashReporting.CaptureMessage("queued");
            await SentryCrashReporting.FlushAsync();
            lock (envelopes) Assert.Contains(envelopes, envelope => envelope.Contains("\"queued\""));
        }

        [Fact]
        public void ReleaseFallsBackToInstallerVersion()
        {
            // With CWA_APP_VERSION removed, the release comes from CWA_INSTALLER_VERSION, 2.3.0.
            Init(appVersion: "");
            SentryCrashReporting.CaptureMessage("release");
            Assert.Contains("\"release\":\"2.3.0\"", Sent());
        }

        /// <summary>
        /// feature/master shows that a branch merely containing master still maps to Development,
        /// while the exact master gives Master and an empty branch Production.
        /// </summary>
        [Theory]
        [InlineData("bugfix/y", "Development")]
        [InlineData("feature/master", "Development")]
        [InlineData("master", "Master")]
        [InlineData("", "Production")]
        public void EnvironmentFollowsTheBranch(string branch, string environment)
        {
            Init(branch);
            SentryCrashReporting.CaptureMessage("environment");
            Assert.Contains($"\"environment\":\"{environment}\"", Sent());
        }
    }
}
