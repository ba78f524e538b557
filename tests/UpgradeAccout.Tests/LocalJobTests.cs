/*
 * Tests library parts that work without the cloud service: link and product-id lookup from config,
 * reading the license from the registered install path, zipping and re-encoding files, logging,
 * config reloading, business-exception icons and base-path helpers. Each test works in a fresh
 * temp folder from NewFolder, so runs don't see each other's files. J36 writes under HKLM, so it
 * needs rights to create that key. J39 and J41 change process-wide state: the current directory,
 * the loaded config and Constants.BaseFilePath.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using UpgradeAccout.Base;
using Xunit;

namespace UpgradeAccout.Tests
{
    /// <summary>
    /// Jobs that need no cloud: J25, J36, J37, J38, J39, J40, J41.
    /// </summary>
    public class LocalJobTests
    {
        /// <summary>
        /// Each call returns a new, empty folder with a GUID-based name under the temp path.
        /// </summary>
        internal static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "upgradeaccout-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void J25_ActivationAndOrderLinksAndProductOfApp()
        {
            var kit = new CSPWebKit();
            // Both links combine the configured address with a fixed path and an orgId query; key
            // 4 is the same config entry that J39 reads ProductId 3001 from.
            Assert.Equal("http://127.0.0.1:18711/store/activeProductByActiveCode/start?orgId=org1", kit.Activate(4, "org1"));
            Assert.Equal("http://127.0.0.1:18711/store/orderInfo/orgOrderListInfo?orgId=org1", kit.GetBuyInfoUrl(4, "org1"));
            Assert.Equal("3001", kit.GetProductIdByAppId("7001"));
            // An app id with no mapping throws InvalidOperationException instead of returning
            // null.
            Assert.Throws<InvalidOperationException>(() => kit.GetProductIdByAppId("9999"));
        }

        [Fact]
        public void J36_ReadLicenseStopsAtItsCheck()
        {
            string install = NewFolder();
            // Points the install path that ReadLicense reads at the empty folder. With no license
            // file, ReadLicense returns null fields instead of throwing.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\SELSARO\\WF\\V8.520\\Install"))
            {
                key.SetValue("CurrentInstPath", install);
            }
            var kit = new CSPWebKit();

            LicenseInfo none = kit.ReadLicense();
            Assert.Null(none.CardNo);
            Assert.Null(none.CDKey);

            Directory.CreateDirectory(Path.Combine(install, "DESKTOP"));
            // A file whose content doesn't pass ReadLicense's check also yields null CardNo and
            // CDKey, not an exception.
            File.WriteAllText(Path.Combine(install, "DESKTOP", "license.lanmeria"),
                Convert.ToBase64String(new byte[128]) + "@@@@tail");
            LicenseInfo bad = kit.ReadLicense();
            Assert.Null(bad.CardNo);
            Assert.Null(bad.CDKey);
        }

        [Fact]
        public void J37_ZipAFolderAndConvertToGB18030()
        {
            string dir = NewFolder();
            string source = Path.Combine(dir, "ledger");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "a.txt"), "1001\t现金");
            File.WriteAllText(Path.Combine(source, "b.txt"), "1002\t银行存款");
            var util = new ZipUtil();

            // doZip creates the missing "out" folder and stores entries relative to the source
            // folder, as "a.txt" rather than "ledger/a.txt".
            Assert.True(util.doZip(source, Path.Combine(dir, "out"), "ledger.zip"));
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(dir, "out", "ledger.zip")))
            {
                Assert.Equal(new[] { "a.txt", "b.txt" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
                // StreamReader decodes as UTF-8, which matches how File.WriteAllText wrote the
                // source files.
                using (var reader = new StreamReader(zip.GetEntry("b.txt").Open()))
                {
                    Assert.Equal("1002\t银行存款", reader.ReadToEnd());
                }
            }
            // A missing source folder makes doZip return false instead of throwing.
            Assert.False(util.doZip(Path.Combine(dir, "missing"), Path.Combine(dir, "out"), "none.zip"));

            string text = Path.Combine(dir, "accounts.txt");
            // Written in the system's default code page; the converted output must match GB18030
            // byte for byte.
            File.WriteAllText(text, "科目余额表", Encoding.Default);
            string converted = Path.Combine(dir, "accounts.gb.txt");
            util.ConvertFileEncoding(text, converted);
            Assert.Equal(Encoding.GetEncoding("GB18030").GetBytes("科目余额表"), File.ReadAllBytes(converted));
            // With a null target, the source file is rewritten in place, so its bytes become equal
            // to the converted copy.
            util.ConvertFileEncoding(text, null);
            Assert.Equal(File.ReadAllBytes(converted), File.ReadAllBytes(text));
        }

        [Fact]
        public void J38_LoggedLineReachesTheLogBesideTheAssembly()
        {
            string marker = "marker-" + Guid.NewGuid().ToString("N");
            // The log sits in a Log folder beside the library assembly, not in the current
            // directory.
            string log = Path.Combine(Path.GetDirectoryName(typeof(CSPWebKit).Assembly.Location), "Log", "UpgradeAccout.log");
            LoggerAdapter.Info(marker);
            LoggerAdapter.Error(marker + "-error", new Exception("boom"));

            string content = "";
            // Polls up to 60 × 500 ms = 30 s, until the error line shows up in the file.
            for (int i = 0; i < 60 && !content.Contains(marker + "-error"); i++)
            {
                Thread.Sleep(500);
                content = File.Exists(log) ? File.ReadAllText(log, Encoding.Default) : "";
            }
            // Lines are split on '\n' only, so a line may still end in '\r'. Info lines carry the
            // `[警告]` tag and Error lines carry `[错误]`, each followed by the [UpgradeAccout]
            // source.
            Assert.Contains("`[警告]`[UpgradeAccout]`", content.Split('\n').First(l => l.EndsWith(marker) || l.EndsWith(marker + "\r")));
            Assert.Contains("`[错误]`[UpgradeAccout]`", content.Split('\n').First(l => l.Contains(marker + "-error")));
        }

        [Fact]
        public void J39_SettingsFromTheConfig()
        {
            string shipped = Path.Combine(Environment.CurrentDirectory, "config", "CloudSubscribeConfig.xml");
            string dir = NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "config"));
            // Replaces the timeout with text that can't be parsed; after loading, CSPTimeOut still
            // reads 10000.
            File.WriteAllText(Path.Combine(dir, "config", "CloudSubscribeConfig.xml"),
                File.ReadAllText(shipped).Replace("<RequestTimeOut>10000<", "<RequestTimeOut>ten seconds<"));
            string before = Environment.CurrentDirectory;
            try
            {
                // LoadConfig reads config relative to the current directory. The finally block
                // restores that directory and reloads, so later tests see the shipped settings.
                Environment.CurrentDirectory = dir;
                CSPConstant.LoadConfig();
                Assert.Equal(10000, CSPConstant.CSPTimeOut);
                Assert.Equal("http://127.0.0.1:18711", CSPConstant.CSPUrl);
                Assert.Equal("3001", CSPConfig.GetConfigValue(4, "ProductId"));
            }
            finally
            {
                Environment.CurrentDirectory = before;
                CSPConstant.LoadConfig();
            }
        }

        [Fact]
        public void J40_BusinessErrorsCarryTheirIconCodes()
        {
            // A new exception reports Error as its icon but writes nothing to Data until the
            // setter runs.
            var ex = new BusinessException("1009", "解析授权内容异常", "", "");
            Assert.Equal("1009", ex.ErrorCode);
            Assert.Equal(ErrorIcon.Error, ex.ErrorIcon);
            Assert.False(ex.Data.Contains("erroricon"));

            foreach (ErrorIcon icon in new[] { ErrorIcon.Information, ErrorIcon.Warning, ErrorIcon.Error, ErrorIcon.FatalError })
            {
                ex.ErrorIcon = icon;
                Assert.Equal(icon, ex.ErrorIcon);
                // The setter stores each icon in Data["erroricon"] as a byte.
                Assert.Equal((byte)icon, (byte)ex.Data["erroricon"]);
            }
            Assert.Equal(ErrorIcon.Error, ErrorLibary.GetErrorIconEnumValue(9));
        }

        [Fact]
        public void J41_BasePathHelpers()
        {
            string beside = Path.GetDirectoryName(typeof(CSPWebKit).Assembly.Location);
            string dir = NewFolder();
            // Configuate takes an existing folder as BaseFilePath, while getAbsolutePath still
            // resolves against the Log folder beside the assembly.
            Constants.Configuate(dir);
            Assert.Equal(Path.Combine(beside, "Log", "x.log"), Constants.getAbsolutePath("x.log"));
            Assert.Equal(dir, Constants.BaseFilePath);
            // A folder that doesn't exist is ignored, and the earlier BaseFilePath stays in place.
            Constants.Configuate(Path.Combine(dir, "missing"));
            Assert.Equal(dir, Constants.BaseFilePath);

            string ip = Constants.GetWebIP();
            // GetWebIP returns either "" or an IPv4 address; in this setup the port is 0 and the
            // virtual path is empty.
            Assert.True(ip == "" || System.Net.IPAddress.Parse(ip).AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            Assert.Equal(0, Constants.GetWebPort());
            Assert.Equal("", Constants.GetVirtualPath());
        }
    }
}
