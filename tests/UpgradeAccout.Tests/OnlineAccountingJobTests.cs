/*
 * Drives the online accounting calls of CSPWebKit and CodeContrast end to end through the shared
 * Cloud fixture. A test creates a user and an organisation, upgrades the organisation, uploads a
 * zipped ledger to get a task id, and builds that task into an account book; the later mapping,
 * progress and save calls need both the book id and the task id. NewUpgradedOrg, Upload and Build
 * chain these steps, so each test works on its own organisation inside the shared "Cloud"
 * collection. Error tests check the codes and messages the kit passes back. One test builds raw
 * CSPRequest objects for a PUT, a POST with headers, and a server that is not listening.
 */
using System.IO;
using System.Linq;
using UpgradeAccout.DTO;
using Xunit;
using static UpgradeAccout.Tests.CloudFixture;

namespace UpgradeAccout.Tests
{
    /// <summary>
    /// The online accounting upgrade and account mapping (J26-J34) against the cloud stand-in, in the
    /// order a caller uses them.
    /// </summary>
    [Collection("Cloud")]
    public class OnlineAccountingJobTests
    {
        /// <summary>
        /// xUnit creates a new test class instance for each test, so each test gets its own
        /// CSPWebKit and CodeContrast.
        /// </summary>
        private readonly CSPWebKit _kit = new CSPWebKit();
        private readonly CodeContrast _contrast = new CodeContrast();

        /// <summary>
        /// Holds what NewUpgradedOrg produces: the signed-in user, the organisation, and the
        /// account name that the accounting calls take alongside the org id.
        /// </summary>
        private class Upgraded
        {
            public CloudUserDTO User;
            public CloudOrgDTO Org;
            public string Account;
        }

        /// <summary>
        /// Signs in, creates an organisation, finds its account name and moves it to the new version.
        /// </summary>
        private Upgraded NewUpgradedOrg()
        {
            var u = new Upgraded { User = NewUser() };
            u.Org = NewOrg(u.User);
            // J16 shows that this name is "org" followed by the org id for a known organisation,
            // and an empty string for an unknown one.
            u.Account = _kit.findOrgAccountByOrgIds(u.Org.OrgId);
            // J26 shows that isAllowUpload stays false until this upgrade succeeds, so Upload
            // would have nothing to upload into before it.
            Assert.True(_kit.UpgradeNewHkj(u.Org.OrgId, u.User.AccessToken).IsSuccess);
            return u;
        }

        /// <summary>
        /// Zips a folder with the given source accounts (code TAB name, a line each) and uploads it.
        /// </summary>
        private string Upload(Upgraded u, params string[] accounts)
        {
            // Unique gives each upload its own temp folder, so repeated uploads in one test do not
            // overwrite each other's zip.
            string dir = Path.Combine(Path.GetTempPath(), Unique("ledger-"));
            Directory.CreateDirectory(Path.Combine(dir, "src"));
            // The lines are joined with \n only, so the last account has no trailing newline.
            File.WriteAllText(Path.Combine(dir, "src", "accounts.txt"), string.Join("\n", accounts));
            // doZip zips the src folder into ledger.zip, written beside src rather than inside it.
            Assert.True(new ZipUtil().doZip(Path.Combine(dir, "src"), dir, "ledger.zip"));
            // The taskId in the reply names this upload for Build and for the mapping, progress
            // and save calls.
            UploadResultDTO upload = _kit.UpLoadTenant(Path.Combine(dir, "ledger.zip"), "ledger.zip", u.Account, u.User.AccessToken, "", u.Org.OrgId);
            // ErrDesc is passed as the failure message, so a refused upload shows the server's
            // reason.
            Assert.True(upload.IsSuccess, upload.ErrDesc);
            return upload.taskId;
        }

        private UploadResultDTO Build(Upgraded u, string taskId, string name)
        {
            // The JSON body carries the task id, the book name, and the period the book is enabled
            // from; that period reappears in the book list lines checked below.
            return _kit.CreateHkjDatabase(u.Account, "", u.User.AccessToken, "{\"taskId\":\"" + taskId + "\",\"name\":\"" + name + "\",\"enabledTimes\":\"2026-01\"}");
        }

        [Fact]
        public void J26_J27_UpgradeAndBindTheToken()
        {
            CloudUserDTO user = NewUser();
            CloudOrgDTO org = NewOrg(user);
            string account = _kit.findOrgAccountByOrgIds(org.OrgId);
            // Before the upgrade the query itself succeeds but reports that upload is not allowed.
            UploadResultDTO before = _kit.GetisUpToHkj(account, user.AccessToken, org.OrgId);
            Assert.True(before.IsSuccess);
            Assert.False(before.isAllowUpload);

            ResultDTO upgraded = _kit.UpgradeNewHkj(org.OrgId, user.AccessToken);
            Assert.True(upgraded.IsSuccess);
            // RetResult holds the text "true", not a bool.
            Assert.Equal("true", upgraded.RetResult);
            Assert.True(_kit.GetisUpToHkj(account, user.AccessToken, org.OrgId).isAllowUpload);

            CloudUserDTO other = NewUser();
            // A second user joins, so the token binding is tried with a member who did not create
            // the organisation.
            _kit.JoinCloudOrg(org.OrgId, org.OrgFullName, other.UserID);
            ResultDTO bound = _kit.HkjChangeTokenOrg(org.OrgId, other.AccessToken);
            Assert.True(bound.IsSuccess);
            Assert.Equal("true", bound.RetResult);

            // "999" stands throughout these tests for an org id that does not exist.
            ResultDTO unknown = _kit.UpgradeNewHkj("999", user.AccessToken);
            Assert.False(unknown.IsSuccess);
            Assert.Equal("组织不存在", unknown.ErrDesc);
            Assert.Equal("accessToken无效", _kit.HkjChangeTokenOrg(org.OrgId, "no-such-token").ErrDesc);
        }

        [Fact]
        public void J28_J29_J30_UploadBuildAndListTheBooks()
        {
            Upgraded u = NewUpgradedOrg();
            // Books get codes in creation order: the first book of an organisation is 001 and the
            // next is 002.
            string taskId = Upload(u, "1001\t库存现金", "1002\t银行存款");
            UploadResultDTO first = Build(u, taskId, "默认账套");
            Assert.True(first.IsSuccess, first.ErrDesc);
            Assert.Equal(taskId, first.taskId);
            Assert.Equal("001", first.accCode);
            UploadResultDTO second = Build(u, Upload(u, "1001\t现金"), "第二账套");
            Assert.Equal("002", second.accCode);

            // Building again with the first task id and the second book's name fails and sets
            // isExistSameAcc.
            UploadResultDTO same = Build(u, taskId, "第二账套");
            Assert.False(same.IsSuccess);
            Assert.True(same.isExistSameAcc);

            // getOrgBookList gives only the first book as accId,accCode. getOrgBookListInfo gives
            // every book, one line each with a trailing newline, as accId, code, name, period and
            // a disabled flag.
            Assert.Equal(first.accId + ",001", _kit.getOrgBookList(u.Account, u.User.AccessToken, u.Org.OrgId).RetResult);
            Assert.Equal(first.accId + ",001,默认账套,2026-01,False\n" + second.accId + ",002,第二账套,2026-01,False\n",
                _kit.getOrgBookListInfo(u.Account, u.User.AccessToken, u.Org.OrgId));
            // getOrgBookID packs three values into the reply: RetResult is the id of the named
            // book, while svrCode and svrName hold the first book's id and code.
            UploadResultDTO named = _kit.getOrgBookID(u.Account, u.User.AccessToken, u.Org.OrgId, "第二账套");
            Assert.Equal(second.accId, named.RetResult);
            Assert.Equal(first.accId, named.svrCode);
            Assert.Equal("001", named.svrName);
        }

        [Fact]
        public void J31_J32_J33_MapAccountsFollowTheTaskAndSave()
        {
            Upgraded u = NewUpgradedOrg();
            string token = u.User.AccessToken;
            // Two of the three source accounts match by code, and the six-digit one has no
            // counterpart; the auto match count below depends on this split.
            string taskId = Upload(u, "1001\t现金", "1002\t银行存款", "140301\t原材料-钢材");
            string bookId = Build(u, taskId, "映射账套").accId;
            // Right after the build, progress reads "2"; after mapping it reads "3".
            Assert.Equal("2", _kit.acctgTransProgress(taskId, u.Account, bookId, token).RetResult);

            UploadResultDTO matched = _contrast.autoMatchGlAccount(u.Account, bookId, token, taskId);
            Assert.True(matched.IsSuccess);
            // ErrCode holds "4-2" on a successful match, so for this call it is not an error flag.
            Assert.Equal("自动匹配2个科目", matched.RetResult);
            Assert.Equal("4-2", matched.ErrCode);
            // A mapped row is tab separated: row number, source code, source name, two fields of
            // 1, an empty field, then the target code and name joined by a space. The count checks
            // that both matched rows are present.
            Assert.Equal(2, _contrast.getDtGlAccountMap(u.Account, bookId, token, taskId).Split('\n').Count(l => l.StartsWith("1\t1001\t现金\t1\t1\t\t1001 库存现金") || l.StartsWith("2\t1002\t")));
            // An unmatched row is the row number, a tab, then code and name joined by a space,
            // with a trailing newline.
            Assert.Equal("3\t140301 原材料-钢材\n", _contrast.getUnDtGlAccountMap(u.Account, bookId, token, taskId));

            // glaccount creates a target account from JSON with no and text, and the reply is
            // deserialized to read the new account's id.
            var added = CloudAppUtility.Deserialize(_contrast.glaccount(u.Account, bookId, token, "{\"no\":\"1403\",\"text\":\"原材料\"}"));
            // The payload pairs source row 3 with the new account's id, and the reply is the text
            // "1".
            Assert.Equal("1", _contrast.saveAccountContrast(u.Account, bookId, token, taskId, "[{\"id\":3,\"financeSubjectId\":" + added["id"] + "}]"));
            Assert.Equal("", _contrast.getUnDtGlAccountMap(u.Account, bookId, token, taskId));
            // Removing the account returns an empty string and puts row 3 back among the unmatched
            // rows, so a mapping does not outlive its target account.
            Assert.Equal("", _contrast.removeAccount(u.Account, bookId, token, added["id"].ToString()));
            Assert.Equal("3\t140301 原材料-钢材\n", _contrast.getUnDtGlAccountMap(u.Account, bookId, token, taskId));
            // Removing the same id a second time reports that the account does not exist.
            Assert.Equal("科目不存在", _contrast.removeAccount(u.Account, bookId, token, added["id"].ToString()));
            // A code already in use (1001) is refused.
            Assert.Equal("科目编码为空或已存在", _contrast.glaccount(u.Account, bookId, token, "{\"no\":\"1001\",\"text\":\"现金\"}"));
            // an error reply with no JSON body gives the transport message
            Assert.Equal("请求服务器出错", _contrast.glaccount(u.Account, bookId, token, "1403 原材料"));

            // After mapping, progress moves to step "3", with "75" in its separate progress field.
            UploadResultDTO progress = _kit.acctgTransProgress(taskId, u.Account, bookId, token);
            Assert.Equal("3", progress.RetResult);
            Assert.Equal("75", progress.progress);
            // svrCode carries the task state: "running" before the save and "finished" after it.
            Assert.Equal("running", _kit.QueryLatestResult(taskId, u.Account, bookId, token).svrCode);

            // The save reply text counts three accounts, the number that were uploaded.
            UploadResultDTO saved = _kit.saveBalanceAndAcctgTrans(taskId, u.Account, bookId, token);
            Assert.True(saved.IsSuccess);
            Assert.Equal("已保存3个科目的余额和流水", saved.RetResult);
            UploadResultDTO latest = _kit.QueryLatestResult(taskId, u.Account, bookId, token);
            Assert.True(latest.IsSuccess);
            Assert.Equal("finished", latest.svrCode);
            // Once finished, the reply reuses its fields: RetResult holds step "4", taskId holds
            // the book id, and svrName holds the outcome.
            Assert.Equal("4", latest.RetResult);
            Assert.Equal(bookId, latest.taskId);
            Assert.Equal("success", latest.svrName);
        }

        [Fact]
        public void J34_DisableAndDeleteAnOldBook()
        {
            Upgraded u = NewUpgradedOrg();
            string token = u.User.AccessToken;
            UploadResultDTO main = Build(u, Upload(u, "1001\t现金"), "当前账套");
            UploadResultDTO old = Build(u, Upload(u, "1001\t现金"), "旧账套");
            // getToken gives a value starting with "bt-" for a known book code and an empty string
            // for unknown code 999.
            Assert.StartsWith("bt-", _kit.getToken(u.Account, old.accCode, token));
            Assert.Equal("", _kit.getToken(u.Account, "999", token));

            // The raw JSON reply is checked for the disabled flag rather than being parsed.
            string disabled = _kit.DisablePreAccount(u.Account, old.accCode, old.accId, u.Org.OrgId, token, "旧账套");
            Assert.Contains("\"disabled\":true", disabled);
            // The old book's line in the book list now ends with True in the disabled column.
            Assert.EndsWith(",旧账套,2026-01,True\n", _kit.getOrgBookListInfo(u.Account, token, u.Org.OrgId));

            // Empty code and id are passed together with the book name, and afterwards only the
            // current book is left in the list.
            string deleted = _kit.DeletePreAccount(u.Account, "", "", u.Org.OrgId, token, "旧账套");
            Assert.Contains("\"success\":true", deleted);
            Assert.Equal(main.accId + ",001,当前账套,2026-01,False\n", _kit.getOrgBookListInfo(u.Account, token, u.Org.OrgId));
        }

        [Fact]
        public void TaskUploadBookAndTokenErrors()
        {
            Upgraded u = NewUpgradedOrg();
            string token = u.User.AccessToken;
            // task-0 was never uploaded. The progress and latest-result calls give ErrCode
            // task.e7001, the save puts its message in RetResult, and the auto match fails with
            // its own message.
            UploadResultDTO unknownTask = _kit.acctgTransProgress("task-0", u.Account, "", token);
            Assert.False(unknownTask.IsSuccess);
            Assert.Equal("task.e7001", unknownTask.ErrCode);
            Assert.Equal("task.e7001", _kit.QueryLatestResult("task-0", u.Account, "", token).ErrCode);
            Assert.Equal("任务不存在", _kit.saveBalanceAndAcctgTrans("task-0", u.Account, "", token).RetResult);
            UploadResultDTO unmatched = _contrast.autoMatchGlAccount(u.Account, "", token, "task-0");
            Assert.False(unmatched.IsSuccess);
            Assert.Equal("任务不存在或账套未创建", unmatched.RetResult);

            // A text file with a .zip name is refused with upload.e1001, so a name ending in .zip
            // is not enough.
            string text = Path.Combine(Path.GetTempPath(), Unique("notzip-") + ".zip");
            File.WriteAllText(text, "1001\t现金");
            UploadResultDTO notZip = _kit.UpLoadTenant(text, "ledger.zip", u.Account, token, "", u.Org.OrgId);
            Assert.False(notZip.IsSuccess);
            Assert.Equal("upload.e1001", notZip.ErrCode);

            // The calls report a bad token in different ways: IsSuccess false, ErrCode 5000, an
            // empty string, or the transport error text.
            UploadResultDTO badToken = _kit.GetisUpToHkj(u.Account, "no-such-token", u.Org.OrgId);
            Assert.False(badToken.IsSuccess);
            Assert.False(badToken.isAllowUpload);
            Assert.Equal("5000", _kit.getOrgBookList(u.Account, "no-such-token", u.Org.OrgId).ErrCode);
            Assert.Equal("", _kit.getOrgBookListInfo(u.Account, "no-such-token", u.Org.OrgId));
            Assert.Equal("请求服务器出错", _kit.DisablePreAccount(u.Account, "001", "", u.Org.OrgId, "no-such-token", "x"));
        }

        [Fact]
        public void RequestsWithABodyAndHeadersOrWithNoReply()
        {
            // These requests are built by hand, setting the method, the relative URL and the
            // header, URL and body dictionaries directly.
            var put = new CSPRequestContent("a PUT with a body");
            put.RequestType = HttpRequestTypeEnum.PUT;
            put.RelativeUrl = "/accounting/none/none/custom/accountBook/disabledStatus";
            put.PostDataDic.Add("disabled", "true");
            // HbResult is the parsed reply dictionary, and the PUT sent without a token gets its
            // message field back.
            Assert.Equal("未授权", new CSPRequest(CSPConstant.AccountingUrl, put).ExecuteAndGetResponse("WebErr").HbResult["message"]);

            var post = new CSPRequestContent("a POST with headers and a body");
            post.RequestType = HttpRequestTypeEnum.POST;
            post.RelativeUrl = "/internal/v1/cencProductActive/findCardNoBySn";
            post.HeadDataDic.Add("appKey", string.Empty);
            post.HeadDataDic.Add("appSecret", string.Empty);
            post.UrlDataDic.Add("productSn", "87650001");
            post.PostDataDic.Add("note", "x");
            Assert.True((bool)new CSPRequest(CSPConstant.GetSvrUrl, post).ExecuteAndGetResponse().HbResult["result"]);

            var build = new CSPRequestContent("no server listens");
            build.RelativeUrl = "/datatransfer/buildTenant/build";
            // The same host on port 1, where nothing is expected to listen, so the request fails
            // before any reply arrives.
            string closed = new System.UriBuilder(CSPConstant.HkjDomain) { Port = 1 }.Uri.ToString().TrimEnd('/');
            // When no reply arrives, ExecuteAndGetResponse throws a plain Exception carrying the
            // generic error text instead of returning a result.
            Assert.Equal("请求服务器出错", Assert.Throws<System.Exception>(() => new CSPRequest(closed, build).ExecuteAndGetResponse("WebErr")).Message);
        }

        [Fact]
        public void EmptyFieldsAreCheckedLocally()
        {
            // Each call gets an empty required id together with a dummy token "t", and comes back
            // with ErrCode 4000.
            Assert.Equal("4000", _kit.CreateHkjDatabase("", "", "t", "{}").ErrCode);
            Assert.Equal("4000", _kit.UpgradeNewHkj("", "t").ErrCode);
            Assert.Equal("4000", _kit.HkjChangeTokenOrg("", "t").ErrCode);
        }
    }
}
