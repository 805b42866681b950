/*
 * Integration tests for the client gateways (authentication, client download, settings and
 * projects) against an UploadServiceHost started once per class on a free loopback port. The
 * constructor points the static URLs.ServiceUrl at that host. Tests reach into the host's
 * UploadService to seed accounts or change the session timeout and client version, always under a
 * lock on the service object, and restore changed values in finally. Login authenticates the
 * configured user for tests that need a session.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Torritix.RALVORIA.ImageUploader.Client.Core.ExceptionHandling;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Authentication;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Download;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Project;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Settings;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Library.Gateway;
using Torritix.RALVORIA.ImageUploader.Library.Gateway.Service_Proxy;
using Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Responses;
using Torritix.RALVORIA.ImageUploader.Services.Core.Model;
using UploadServices;
using Xunit;

namespace ImageUploader.Tests
{
    /// <summary>
    /// The upload services replacement on a free port of 127.0.0.1, which the gateways are pointed at.
    /// </summary>
    public sealed class UploadServicesFixture : IDisposable
    {
        /// <summary>
        /// The host is started with these credentials, and Login and the tests authenticate with
        /// them.
        /// </summary>
        public const string User = "tester@example.com";
        public const string Password = "secret";

        public UploadServicesFixture()
        {
            Host = new UploadServiceHost(FreePort(), User, Password);
            Host.Start();
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose a free port, which is read from the endpoint and
        /// then released for the host to use.
        /// </summary>
        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public UploadServiceHost Host { get; private set; }

        public void Dispose()
        {
            Host.Dispose();
        }
    }

    /// <summary>
    /// The shared UploadServices collection keeps these tests from running in parallel with
    /// HybirTests, which also set the static URLs.ServiceUrl.
    /// </summary>
    [Collection("UploadServices")]
    public class GatewayTests : IClassFixture<UploadServicesFixture>
    {
        private readonly UploadService _service;

        public GatewayTests(UploadServicesFixture fixture)
        {
            _service = fixture.Host.Service;
            URLs.ServiceUrl = fixture.Host.BaseUrl;
        }

        private static void Login()
        {
            using (var gateway = new AuthenticationGateway())
                Assert.True(gateway.AuthenticateUser(UploadServicesFixture.User, UploadServicesFixture.Password, "US"));
        }

        /// <summary>
        /// Seeds an account for the test user under the service lock. A blocked account is what
        /// GetSiNumberStatus reports as PreventUpload.
        /// </summary>
        private AccountProject AddAccount(string siNumber, bool blocked)
        {
            lock (_service)
            {
                var account = new AccountProject
                {
                    Email = UploadServicesFixture.User, Blocked = blocked,
                    Detail = _service.NewDetail(siNumber, "Project " + siNumber, ProjectSourceTypeID.SIProject, Guid.Empty)
                };
                _service.Accounts.Add(account);
                return account;
            }
        }

        [Fact]
        public void Login_AcceptsOnlyTheConfiguredUserAndPassword()
        {
            using (var gateway = new AuthenticationGateway())
            {
                // A wrong password returns false instead of throwing and leaves no session, so a
                // heartbeat throws InvalidClientAccessException.
                Assert.False(gateway.AuthenticateUser(UploadServicesFixture.User, "wrong", "US"));
                Assert.Throws<InvalidClientAccessException>(() => gateway.SendHeartbeat());

                // The e-mail matches even when upper-cased, so the user name is compared ignoring
                // case.
                Assert.True(gateway.AuthenticateUser(UploadServicesFixture.User.ToUpperInvariant(), UploadServicesFixture.Password, "US"));
                gateway.SendHeartbeat();
                // CloseSession ends the session, so the next heartbeat is refused again.
                gateway.CloseSession();
                Assert.Throws<InvalidClientAccessException>(() => gateway.SendHeartbeat());
            }
        }

        [Fact]
        public void Heartbeat_AfterTheSessionExpired_RaisesInvalidSession()
        {
            Login();
            // With a 300 ms timeout and a 600 ms sleep, the session from Login lapses. An expired
            // session gives InvalidSessionException, which is distinct from the
            // InvalidClientAccessException raised when there is no session.
            lock (_service)
                _service.SessionTimeout = TimeSpan.FromMilliseconds(300);
            try
            {
                Thread.Sleep(600);
                using (var gateway = new AuthenticationGateway())
                    Assert.Throws<InvalidSessionException>(() => gateway.SendHeartbeat());
            }
            finally
            {
                // The default timeout is restored so later tests keep their sessions.
                lock (_service)
                    _service.SessionTimeout = TimeSpan.FromMinutes(15);
            }
        }

        [Fact]
        public void ClientVersion_BelowTheCurrentOne_IsOutdatedAndTheInstallerIsServed()
        {
            using (var gateway = new ClientDownloadGateway())
            {
                // With the host's initial version the client counts as current. Raising the host's
                // version to 9999.0.0.0 makes it outdated.
                Assert.True(gateway.ClientIsCurrent("AMF").IsCurrent);
                lock (_service)
                    _service.CurrentClientVersion = "9999.0.0.0";
                try
                {
                    var version = gateway.ClientIsCurrent("APCC");
                    Assert.False(version.IsCurrent);
                    // The download location is built per product code. The script served there
                    // contains the host's current version.
                    Assert.EndsWith("/download/APCC/ImageUploaderSetup.cmd", version.DownloadLocation);
                    using (var http = new HttpClient())
                        Assert.Contains("9999.0.0.0", http.GetStringAsync(version.DownloadLocation).Result);
                }
                finally
                {
                    lock (_service)
                        _service.CurrentClientVersion = "1.0.0.0";
                }
            }
        }

        [Fact]
        public void Settings_AreReadByKey()
        {
            ISettingsGateway settings = new SettingsGateway();

            // Settings lookups are typed. A missing key returns the supplied default (7).
            // EnableWimDeDuplicationEmea returns false although true is passed as default, so the
            // host defines it.
            Assert.Equal(5L, settings.GetSettings<long>("ClientSessionKeepAliveInterval"));
            Assert.False(settings.GetSettings("EnableWimDeDuplicationEmea", true));
            Assert.Equal(7, settings.GetSettings("NoSuchKey", 7));
        }

        [Fact]
        public void SiNumberStatus_IsBlockedInProgressOrFree()
        {
            Login();
            AddAccount("SI2000001", true);
            var free = AddAccount("SI2000002", false);

            using (var gateway = new ProjectGateway())
            {
                // A blocked account gives PreventUpload and an unblocked one gives Available. The
                // same SI number queried with EMEA gives Error.
                Assert.Equal(SiNumberStatus.PreventUpload, gateway.GetSiNumberStatus("SI2000001", "AMF"));
                Assert.Equal(SiNumberStatus.Available, gateway.GetSiNumberStatus("SI2000002", "AMF"));
                Assert.Equal(SiNumberStatus.Error, gateway.GetSiNumberStatus("SI2000002", "EMEA"));

                var project = new ProjectData { ProjectGuid = Guid.NewGuid(), ProjectDetail = free.Detail };
                project.Status.JobStatus = JobStatus.Scanning;
                // A project in Scanning marks its SI number InProgress. Updating it to Canceled
                // makes the number Available again.
                gateway.CreateProject(project);
                Assert.Equal(SiNumberStatus.InProgress, gateway.GetSiNumberStatus("SI2000002", "AMF"));

                project.Status.JobStatus = JobStatus.Canceled;
                gateway.UpdateProjectStatus(project);
                Assert.Equal(SiNumberStatus.Available, gateway.GetSiNumberStatus("SI2000002", "AMF"));
            }
        }

        [Fact]
        public void Project_ChosenFromTheList_IsCreatedAndItsStatusUpdated()
        {
            Login();
            using (var gateway = new ProjectGateway())
            {
                bool canContinue = false;
                // canContinue is passed by ref and set true by the call. First throws if the host
                // has no SI1000001 project.
                var detail = gateway.GetProjectList(UploadServicesFixture.User, "AMF", ref canContinue).First(p => p.SINumber == "SI1000001");
                Assert.True(canContinue);
                Assert.NotNull(detail.Customer);

                var project = new ProjectData { ProjectGuid = Guid.NewGuid(), ProjectDetail = detail };
                project.Status.JobType = JobType.Monolithic;
                // Validating a monolithic job also sets AllowMonolithicUpload on the project.
                Assert.True(gateway.ValidateExportCompliance(project));
                Assert.True(project.AllowMonolithicUpload);

                project.Status.JobStatus = JobStatus.Scanning;
                Assert.True(gateway.CreateProject(project));
                project.Status.JobStatus = JobStatus.Complete;
                Assert.True(gateway.UpdateProjectStatus(project));
                // The status is checked on the host side, keyed by ProjectGuid.
                lock (_service)
                    Assert.Equal(JobStatus.Complete, _service.Projects[project.ProjectGuid].JobStatus);

                // An unknown ProjectGuid makes UpdateProjectStatus throw ProjectUpdateException
                // instead of returning false.
                project.ProjectGuid = Guid.NewGuid();
                Assert.Throws<ProjectUpdateException>(() => gateway.UpdateProjectStatus(project));
            }
        }
    }
}
