/*
 * Checks CSPWebKit's subscription, trial, product order, partner, serial and buy link calls, with
 * each test creating its own user and organisation through CloudFixture's NewUser and NewOrg. Stub
 * POSTs to /stub paths set server state, such as a paid trial, a subscription version or an order,
 * which the test then reads back through the kit. NewSerial gives each test a fresh serial, so
 * partner records from other tests or runs do not interfere. The last tests cover error codes, a
 * raw trial request for an unknown product, and empty fields refused with 4000.
 */
using System;
using System.Linq;
using System.Web;
using UpgradeAccout.DTO;
using Xunit;
using static UpgradeAccout.Tests.CloudFixture;

namespace UpgradeAccout.Tests
{
    /// <summary>
    /// Subscriptions, store, partners and serials (J17-J24) against the cloud stand-in.
    /// </summary>
    [Collection("Cloud")]
    public class SubscriptionJobTests
    {
        private readonly CSPWebKit _kit = new CSPWebKit();

        /// <summary>
        /// "9" followed by a random number from 10000000 to 99999998 (the upper bound of Next is
        /// exclusive) gives a nine-character serial. The Random is seeded from a new GUID's hash,
        /// so serials made in quick succession still differ.
        /// </summary>
        private static string NewSerial()
        {
            return "9" + new Random(Guid.NewGuid().GetHashCode()).Next(10000000, 99999999);
        }

        [Fact]
        public void J17_SubscribeCheckAndCancelTheUnlimitedAppPackage()
        {
            CloudUserDTO user = NewUser();
            CloudOrgDTO subscribed = NewOrg(user);
            CloudOrgDTO other = NewOrg(user);
            // An unsubscribed organisation reads as an empty RetResult, not "false".
            Assert.Equal("", _kit.GetOrgIsSubscribeT6(user.AccessToken, subscribed.OrgId).RetResult);

            Assert.True(_kit.SetOrgSubscribeT6(user.AccessToken, subscribed.OrgId).IsSuccess);
            Assert.Equal("true", _kit.GetOrgIsSubscribeT6(user.AccessToken, subscribed.OrgId).RetResult);
            // While subscribed, the organisation drops out of GetCloudOrgList, which shows only
            // the other one as id, \r, name. After cancelling, the organisation is listed again.
            Assert.Equal(other.OrgId + "\r" + other.OrgFullName, _kit.GetCloudOrgList(user.AccessToken).RetResult);

            // Cancelling takes only the org id, with no token.
            Assert.True(_kit.UnsetOrgSubscribeT6(subscribed.OrgId).IsSuccess);
            Assert.Equal("", _kit.GetOrgIsSubscribeT6(user.AccessToken, subscribed.OrgId).RetResult);
            Assert.Contains(subscribed.OrgId + "\r", _kit.GetCloudOrgList(user.AccessToken).RetResult);
        }

        [Fact]
        public void J18_TrialAndItsState()
        {
            CloudUserDTO user = NewUser();
            CloudOrgDTO org = NewOrg(user);
            ResultDTO before = _kit.GetOrgSubscribePelvovo(user.AccessToken, org.OrgId);
            Assert.True(before.IsSuccess);
            // The trial state comes in ErrCode: "1" before any trial, "5" during one (with ErrDesc
            // padded by spaces), and "" once paid.
            Assert.Equal("1", before.ErrCode);

            Assert.True(_kit.SetOrgSubscribePelvovo(user.AccessToken, org.OrgId, "P001", "推荐人").IsSuccess);
            ResultDTO trial = _kit.GetOrgSubscribePelvovo(user.AccessToken, org.OrgId);
            Assert.Equal("5", trial.ErrCode);
            Assert.Equal(" 试用中 ", trial.ErrDesc);

            // The Stub call with the org id and CSPConstant.ProductID makes the server treat this
            // organisation as paid, which the next read reflects.
            Stub("POST", "/stub/paid?orgId=" + org.OrgId + "&productId=" + CSPConstant.ProductID);
            ResultDTO paid = _kit.GetOrgSubscribePelvovo(user.AccessToken, org.OrgId);
            Assert.True(paid.IsSuccess);
            Assert.Equal("", paid.ErrCode);
        }

        [Fact]
        public void J19_SubscribedAppDetails()
        {
            CloudUserDTO user = NewUser();
            CloudOrgDTO org = NewOrg(user);
            // Subscribing first gives the details call an app to report.
            _kit.SetOrgSubscribeT6(user.AccessToken, org.OrgId);

            SubAppDetailInfoDTO detail = _kit.GetOrgSubAppDetailInfo(user.AccessToken, org.OrgId);
            Assert.True(detail.IsSuccess);
            Assert.Equal(CSPConstant.AppID, detail.AppId);
            Assert.Equal("1", detail.Status);
            Assert.Equal("1", detail.Version);
            // StartDate is compared with today's date in yyyy-MM-dd, so this check assumes the
            // server and the test agree on the current day.
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), detail.StartDate);
            // With no version set the call reports "Other"; the stubs below set versions 98 and
            // 301, which come back as RYB and ZYB.
            Assert.Equal("Other", _kit.NewGetOrgSubscribeHkjInfor(user.AccessToken, org.OrgId).Version);

            Stub("POST", "/stub/subscription?orgId=" + org.OrgId + "&version=98&startDate=2026-01-01&endDate=2026-12-31");
            SubAppDetailInfoDTO ryb = _kit.NewGetOrgSubscribeHkjInfor(user.AccessToken, org.OrgId);
            Assert.Equal("RYB", ryb.Version);
            Assert.Equal("2026-01-01", ryb.StartDate);
            Assert.Equal("2026-12-31", ryb.EndDate);
            Assert.Equal("1", ryb.Status);

            // A subscription set without dates reads back with an empty StartDate.
            Stub("POST", "/stub/subscription?orgId=" + org.OrgId + "&version=301");
            SubAppDetailInfoDTO zyb = _kit.NewGetOrgSubscribeHkjInfor(user.AccessToken, org.OrgId);
            Assert.Equal("ZYB", zyb.Version);
            Assert.Equal("", zyb.StartDate);

            // A user who is not in the organisation gets 20123.
            Assert.Equal("20123", _kit.NewGetOrgSubscribeHkjInfor(NewUser().AccessToken, org.OrgId).ErrCode);
        }

        [Fact]
        public void J20_OrderedOnlineAccountingProduct()
        {
            CloudUserDTO user = NewUser();
            CloudOrgDTO cxb = NewOrg(user);
            CloudOrgDTO zyb = NewOrg(user);
            // With no order the call succeeds with an empty RetResult.
            ResultDTO none = _kit.GetOrgSubscribeHkjInfor(cxb.OrgId);
            Assert.True(none.IsSuccess);
            Assert.Equal("", none.RetResult);

            // An order for ProductID reads back as CXB and one for ZybProductID as ZYB, and this
            // query needs only the org id.
            Stub("POST", "/stub/order?orgId=" + cxb.OrgId + "&productId=" + CSPConstant.ProductID);
            Stub("POST", "/stub/order?orgId=" + zyb.OrgId + "&productId=" + CSPConstant.ZybProductID);
            Assert.Equal("CXB", _kit.GetOrgSubscribeHkjInfor(cxb.OrgId).RetResult);
            Assert.Equal("ZYB", _kit.GetOrgSubscribeHkjInfor(zyb.OrgId).RetResult);
        }

        [Fact]
        public void J21_J22_RegisterALeadThenFindItsPartner()
        {
            CloudUserDTO user = NewUser();
            string serial = NewSerial();
            // Registering a serial with a known partner code succeeds with an empty ErrCode;
            // SerialWithNoPartner shows 3002 for an unknown code.
            ResultDTO lead = _kit.UpDogInforToCloud(serial, "13912345678", "P001");
            Assert.True(lead.IsSuccess);
            Assert.Equal("", lead.ErrCode);

            Assert.Equal("P001", _kit.GetPartnerBySn(user.AccessToken, serial));
            // GetSvrName puts the partner code in svrCode and the service centre name in svrName.
            UploadResultDTO svr = _kit.GetSvrName(serial, user.AccessToken);
            Assert.True(svr.IsSuccess);
            Assert.Equal("P001", svr.svrCode);
            Assert.Equal("华东服务中心", svr.svrName);
        }

        [Fact]
        public void J23_CardOfASerialAndOrganisationOfACard()
        {
            // The method name begins with the single ligature character "ﬁ", not the letters f and
            // i, so calls must use that character.
            UploadResultDTO card = _kit.ﬁndCardNoBySn("87650002");
            Assert.True(card.IsSuccess);
            Assert.Equal("C870002", card.svrCode);
            Assert.Equal("演示客户乙", card.svrName);

            // The card does not resolve to an organisation until SetCloudOrgDogID links the serial
            // to one.
            Assert.False(_kit.QueryCiaInfoByCardNo("C870002").IsSuccess);
            CloudOrgDTO org = NewOrg(NewUser());
            _kit.SetCloudOrgDogID(org.OrgId, "87650002");
            UploadResultDTO found = _kit.QueryCiaInfoByCardNo("C870002");
            Assert.Equal(org.OrgId, found.svrCode);
            Assert.Equal(org.OrgFullName, found.svrName);
            // An unknown serial has no card.
            Assert.False(_kit.ﬁndCardNoBySn("11111111").IsSuccess);
        }

        [Fact]
        public void J24_BuyLink()
        {
            CloudUserDTO user = NewUser();
            CloudOrgDTO org = NewOrg(user);
            string serial = NewSerial();
            _kit.UpDogInforToCloud(serial, "13912345678", "P002");

            // GetBuyUrl returns an absolute URL, and its query string is checked field by field.
            var link = new Uri(_kit.GetBuyUrl(4, org.OrgId, user.AccessToken, serial, "CDKEY-1"));
            var query = HttpUtility.ParseQueryString(link.Query);
            Assert.Equal("3001", query["productId"]);
            Assert.Equal(org.OrgId, query["orgId"]);
            // agentCode is the partner just registered for this serial, so the link carries the
            // partner looked up by serial.
            Assert.Equal("P002", query["agentCode"]);
            // Only sizes are checked: uid decodes to a whole number of 8-byte blocks, and
            // challengeCode to as many bytes as CSPConstant.RSA_M decodes to.
            Assert.Equal(0, Convert.FromBase64String(query["uid"]).Length % 8);
            Assert.Equal(Convert.FromBase64String(CSPConstant.RSA_M).Length, Convert.FromBase64String(query["challengeCode"]).Length);
        }

        [Fact]
        public void SubscriptionAndTrialErrors()
        {
            CloudUserDTO user = NewUser();
            CloudOrgDTO org = NewOrg(user);
            _kit.SetOrgSubscribeT6(user.AccessToken, org.OrgId);
            // Subscribing the same organisation a second time gives 20415.
            ResultDTO again = _kit.SetOrgSubscribeT6(user.AccessToken, org.OrgId);
            Assert.Equal("20415", again.ErrCode);
            Assert.Equal("订阅已存在", again.ErrDesc);
            // Unknown org 999 gives 20204 both when subscribing and when cancelling.
            Assert.Equal("20204", _kit.SetOrgSubscribeT6(user.AccessToken, "999").ErrCode);
            Assert.Equal("20204", _kit.UnsetOrgSubscribeT6("999").ErrCode);

            _kit.SetOrgSubscribePelvovo(user.AccessToken, org.OrgId, "", "");
            // A second trial while one is running gives 5017; this ErrDesc has no surrounding
            // spaces, unlike the state read in J18.
            ResultDTO running = _kit.SetOrgSubscribePelvovo(user.AccessToken, org.OrgId, "", "");
            Assert.Equal("5017", running.ErrCode);
            Assert.Equal("试用中", running.ErrDesc);

            var content = new CSPRequestContent("trial of an unknown product");
            content.RequestType = HttpRequestTypeEnum.POST;
            content.RelativeUrl = "/api/v1/appstore/trialProduct";
            content.PostDataDic.Add("appKey", string.Empty);
            content.PostDataDic.Add("access_token", user.AccessToken);
            content.PostDataDic.Add("orgId", org.OrgId);
            content.PostDataDic.Add("productId", "4040");
            // ApiType.PELVOVO is set on this raw request, and the error object in the reply
            // carries code 4001 as a string.
            var request = new CSPRequest(CSPConstant.PelvovoUrl, content) { ApiType = ApiType.PELVOVO };
            var error = (System.Collections.Generic.Dictionary<string, object>)request.ExecuteAndGetResponse().HbResult["error"];
            Assert.Equal("4001", error["code"]);
        }

        [Fact]
        public void SerialWithNoPartner()
        {
            CloudUserDTO user = NewUser();
            string serial = NewSerial();
            // A serial that was never registered has no partner: GetPartnerBySn gives an empty
            // string and GetSvrName gives 3001.
            Assert.Equal("", _kit.GetPartnerBySn(user.AccessToken, serial));
            UploadResultDTO svr = _kit.GetSvrName(serial, user.AccessToken);
            Assert.False(svr.IsSuccess);
            Assert.Equal("3001", svr.ErrCode);

            // An unknown partner code still succeeds but flags 3002, and no partner is stored for
            // the serial.
            ResultDTO unknown = _kit.UpDogInforToCloud(serial, "13912345678", "P999");
            Assert.True(unknown.IsSuccess);
            Assert.Equal("3002", unknown.ErrCode);
            Assert.Equal("", _kit.GetPartnerBySn(user.AccessToken, serial));
        }

        [Fact]
        public void EmptyFieldsAreCheckedLocally()
        {
            // Each call leaves one required value empty and comes back with 4000.
            Assert.Equal("4000", _kit.SetOrgSubscribeT6("t", "").ErrCode);
            Assert.Equal("4000", _kit.UnsetOrgSubscribeT6("").ErrCode);
            Assert.Equal("4000", _kit.SetOrgSubscribePelvovo("t", "", "", "").ErrCode);
            Assert.Equal("4000", _kit.GetOrgSubscribePelvovo("t", "").ErrCode);
            Assert.Equal("4000", _kit.GetOrgSubscribeHkjInfor("").ErrCode);
            Assert.Equal("4000", _kit.UpDogInforToCloud("", "1", "P001").ErrCode);
        }
    }
}
