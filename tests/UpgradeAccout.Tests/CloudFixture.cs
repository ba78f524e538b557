/*
 * Launches the CloudStub program once per "Cloud" test collection, polls it until it answers, and
 * kills it when the fixture is disposed. The static helpers send raw HTTP requests to the stub.
 * They also build a registered, signed-in user and an organisation for that user. Between asking
 * for a registration code and registering, NewUser reads that code back from the stub's outbox, so
 * the two library calls must happen in that order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using UpgradeAccout.DTO;
using Xunit;

namespace UpgradeAccout.Tests
{
    /// <summary>
    /// Starts stubs/CloudStub once for the cloud tests, on the address the shipped config names,
    /// and stops it at the end.
    /// </summary>
    public class CloudFixture : IDisposable
    {
        private readonly Process _stub;

        public CloudFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder until it reaches a parent folder that contains
            // "stubs"; the loop has no other exit.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            // Takes the most recently written CloudStub.dll from any build output folder, so an
            // older Debug or Release copy is not picked; First throws if no copy has been built.
            string dll = Directory.GetFiles(Path.Combine(dir, "stubs", "CloudStub", "bin"), "CloudStub.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "CloudSubscribeConfig.xml");
            // The stub gets the same config file as the library, so both agree on the address held
            // in CSPConstant.CSPUrl.
            _stub = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" \"" + config + "\"") { UseShellExecute = false });
            // Retries every 250 ms; the filter stops catching at i = 120, so the 121st failure is
            // thrown and the wait is capped at about 30 seconds.
            for (int i = 0; ; i++)
            {
                try
                {
                    Stub("GET", "/stub/outbox?identify=ready");
                    return;
                }
                catch (WebException) when (i < 120)
                {
                    Thread.Sleep(250);
                }
            }
        }

        /// <summary>
        /// A test-only call to the stand-in (the outbox, paid state, orders).
        /// </summary>
        public static string Stub(string method, string pathAndQuery)
        {
            using (var client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
            {
                string url = CSPConstant.CSPUrl + pathAndQuery;
                // Any method other than GET is sent with an empty body; a failing status surfaces
                // as a WebException.
                return method == "GET" ? client.DownloadString(url) : client.UploadString(url, method, "");
            }
        }

        public static string Unique(string prefix)
        {
            // Appends the first ten hex digits of a new GUID, for example "u" + "3f9a0c1b2d".
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>
        /// Registers a new e-mail user through the library and signs it in.
        /// </summary>
        public static CloudUserDTO NewUser(string password = "pass1234")
        {
            var kit = new CSPWebKit();
            string email = Unique("u") + "@example.com";
            Assert.True(kit.SendRegistCode(email).IsSuccess);
            // The outbox query returns the code the stub recorded for this address. The nickname
            // uses characters 1–4 of the e-mail, which are the first four hex digits after the
            // "u".
            Assert.True(kit.RegisterCloudUser(email, password, Stub("GET", "/stub/outbox?identify=" + email), "用户" + email.Substring(1, 4)).IsSuccess);
            CloudUserDTO user = kit.GetCloudUserInfoByPassword(email, password, false);
            Assert.True(user.IsSuccess, user.ErrCode);
            return user;
        }

        /// <summary>
        /// A new organisation of the given user's.
        /// </summary>
        public static CloudOrgDTO NewOrg(CloudUserDTO user)
        {
            CloudOrgDTO org = new CSPWebKit().CreateCloudOrg(user.AccessToken, Unique("企业"), "");
            Assert.True(org.IsSuccess, org.ErrCode);
            return org;
        }

        public void Dispose()
        {
            // WaitForExit bounds teardown at 5 seconds after the kill.
            _stub.Kill();
            _stub.WaitForExit(5000);
        }
    }

    /// <summary>
    /// Test classes marked [Collection("Cloud")] share a single CloudFixture instance, so the stub
    /// starts only once for all of them.
    /// </summary>
    [CollectionDefinition("Cloud")]
    public class CloudCollection : ICollectionFixture<CloudFixture>
    {
    }
}
