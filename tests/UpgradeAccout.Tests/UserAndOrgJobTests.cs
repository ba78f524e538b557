/*
 * Covers CSPWebKit's sign-in, registration, user lookup and organisation calls, plus the
 * CIAApiHelper token calls, with each test creating its own users and organisations through
 * CloudFixture. Successes are checked field by field, often on RetResult text the kit builds, such
 * as one "id\rname" line per organisation. Failures are checked on the codes the kit returns in
 * ErrCode, or that CIAApiHelper throws in a BusinessException. Stub GET calls read back the
 * registration codes that were sent. The final tests send raw requests with a wrong app key or
 * secret, and call methods with empty required fields.
 */
using System.Collections.Generic;
using UpgradeAccout.Base;
using UpgradeAccout.DTO;
using Xunit;
using static UpgradeAccout.Tests.CloudFixture;

namespace UpgradeAccout.Tests
{
    /// <summary>
    /// Sign-in, users and organisations (J1-J16) against the cloud stand-in.
    /// </summary>
    [Collection("Cloud")]
    public class UserAndOrgJobTests
    {
        private readonly CSPWebKit _kit = new CSPWebKit();

        [Fact]
        public void J1_SignInWithPassword()
        {
            CloudUserDTO user = NewUser("secret-1");
            // Here the MD5-hashed password goes with true, while elsewhere in these tests the
            // plain password goes with false; both forms sign in.
            CloudUserDTO again = _kit.GetCloudUserInfoByPassword(user.Identify, MD5.GetMD5_32("secret-1"), true);
            Assert.True(again.IsSuccess);
            Assert.Equal(user.UserID, again.UserID);
            // Each sign-in issues a new access token for the same user.
            Assert.NotEqual(user.AccessToken, again.AccessToken);

            // The timeout variant must not leave its 3000 in the static CSPConstant.CSPTimeOut, so
            // the value is compared before and after.
            int before = CSPConstant.CSPTimeOut;
            CloudUserDTO timed = _kit.GetCloudUserInfoByPasswordTimeout(user.Identify, "secret-1", false, 3000);
            Assert.True(timed.IsSuccess);
            Assert.Equal(user.UserID, timed.UserID);
            Assert.Equal(before, CSPConstant.CSPTimeOut);
        }

        [Fact]
        public void J2_FindUserByIdentify()
        {
            CloudUserDTO user = NewUser();
            CloudUserDTO found = _kit.findUserByIdentify(user.Identify);
            // RetResult is "1" when the identify is registered and "0" when it is not.
            Assert.Equal("1", found.RetResult);
            Assert.Equal(user.UserID, found.UserID);
            Assert.Equal("0", _kit.findUserByIdentify(Unique("nobody") + "@example.com").RetResult);
        }

        [Fact]
        public void J3_J4_RegistrationCodeByEmailAndMobileThenRegister()
        {
            // "139" is followed by eight digits taken from characters 10 to 17 of the current tick
            // count, so each run gets a new number.
            string mobile = "139" + System.DateTime.Now.Ticks.ToString().Substring(10, 8);
            Assert.True(_kit.SendRegistCode(mobile).IsSuccess);
            // The outbox stub returns the code sent to that identify, which must be six characters
            // long.
            string code = Stub("GET", "/stub/outbox?identify=" + mobile);
            Assert.Equal(6, code.Length);
            CloudUserDTO registered = _kit.RegisterCloudUser(mobile, "mob-pass", code, "手机用户");
            Assert.True(registered.IsSuccess, registered.ErrCode);
            Assert.Equal(registered.UserID, _kit.GetCloudUserInfoByPassword(mobile, "mob-pass", false).UserID);

            string email = Unique("mail") + "@example.com";
            Assert.True(_kit.SendRegistCode(email).IsSuccess);
            Assert.True(_kit.RegisterCloudUser(email, "mail-pass", Stub("GET", "/stub/outbox?identify=" + email), "邮箱用户").IsSuccess);
            Assert.True(_kit.GetCloudUserInfoByPassword(email, "mail-pass", false).IsSuccess);
        }

        [Fact]
        public void J5_J6_CloudIdentityTokenAndAuthCode()
        {
            CloudUserDTO user = NewUser("cia-pass");
            // GetToken signs in with the plain password and returns a token that the kit accepts.
            string token = CIAApiHelper.GetToken(user.Identify, "cia-pass");
            Assert.True(_kit.GetCloudOrgList(token).IsSuccess);

            UploadResultDTO code = _kit.GetAuthentication_code(token);
            Assert.True(code.IsSuccess);
            // An auth code can be exchanged for a token only once; the reuse below throws
            // BusinessException 25004.
            string byCode = CIAApiHelper.GetTokenByAuthCode(code.RetResult);
            Assert.True(_kit.GetCloudOrgList(byCode).IsSuccess);

            var reused = Assert.Throws<BusinessException>(() => CIAApiHelper.GetTokenByAuthCode(code.RetResult));
            Assert.Equal("25004", reused.ErrorCode);
            Assert.False(_kit.GetAuthentication_code("no-such-token").IsSuccess);
        }

        [Fact]
        public void J7_J8_J9_OrganisationsOfTheUser()
        {
            CloudUserDTO user = NewUser();
            CloudOrgDTO first = NewOrg(user);
            CloudOrgDTO second = NewOrg(user);

            ResultDTO list = _kit.GetCloudOrgList(user.AccessToken);
            Assert.True(list.IsSuccess);
            // Organisations come back as id and full name split by \r, one per line split by \n,
            // in creation order, with no trailing newline.
            Assert.Equal(first.OrgId + "\r" + first.OrgFullName + "\n" + second.OrgId + "\r" + second.OrgFullName, list.RetResult);
            Assert.Equal(second.OrgFullName, _kit.GetCloudOrgFullName(user.AccessToken, second.OrgId).RetResult);

            // Creating a second organisation with an existing full name is refused with 20231.
            CloudOrgDTO taken = _kit.CreateCloudOrg(user.AccessToken, first.OrgFullName, "");
            Assert.False(taken.IsSuccess);
            Assert.Equal("20231", taken.ErrCode);
            Assert.Equal("20106", _kit.GetCloudOrgList("no-such-token").ErrCode);
        }

        [Fact]
        public void J10_J11_JoinAnExistingUserAndAskWhoBelongs()
        {
            CloudUserDTO owner = NewUser();
            CloudUserDTO other = NewUser();
            CloudUserDTO outsider = NewUser();
            CloudOrgDTO org = NewOrg(owner);

            CloudOrgDTO joined = _kit.JoinCloudOrg(org.OrgId, org.OrgFullName, other.UserID);
            Assert.True(joined.IsSuccess);
            Assert.Equal(org.OrgId, joined.OrgId);

            // The membership answer is the text "true" or "false".
            Assert.Equal("true", _kit.GetJoinedCloudUserId(org.OrgId, other.UserID).RetResult);
            Assert.Equal("false", _kit.GetJoinedCloudUserId(org.OrgId, outsider.UserID).RetResult);
            // The comma list is filtered down to members, so owner and other come back and the
            // outsider is dropped.
            Assert.Equal(owner.UserID + "," + other.UserID,
                _kit.GetJoinedCloudUserIdList(org.OrgId, owner.UserID + "," + outsider.UserID + "," + other.UserID).RetResult);
        }

        [Fact]
        public void J12_RegisterPeopleIntoAnOrganisation()
        {
            CloudUserDTO owner = NewUser();
            CloudOrgDTO org = NewOrg(owner);
            string one = Unique("inv") + "@example.com", two = Unique("inv") + "@example.com", three = Unique("inv") + "@example.com";

            // The reply is JSON whose result field is read as a bool; a failing call returns an
            // empty string instead, as the last two checks show.
            string reply = _kit.RegCloudUserAndJoinOrg("老板", false, one, "张三", org.OrgId);
            Assert.True((bool)CloudAppUtility.Deserialize(reply)["result"]);
            // Identifies and names are matched up as two comma lists; one name for two identifies
            // gives an empty reply.
            string many = _kit.RegCloudUsersAndJoinOrg("老板", false, two + "," + three, "李四,王五", org.OrgId);
            Assert.True((bool)CloudAppUtility.Deserialize(many)["result"]);

            // organizationUser1 joins the chosen field of every member with spaces: the owner
            // first, then the invitees in order.
            string ids = _kit.organizationUser1("1", org.OrgId, "identify");
            Assert.Equal(owner.Identify + " " + one + " " + two + " " + three, ids);
            Assert.Equal("", _kit.RegCloudUserAndJoinOrg("老板", false, one, "张三", "999"));
            Assert.Equal("", _kit.RegCloudUsersAndJoinOrg("老板", false, two + "," + three, "李四", org.OrgId));
        }

        [Fact]
        public void J13_UniqueCodeAndId()
        {
            CloudUserDTO user = NewUser();
            CloudOrgDTO org = NewOrg(user);
            // An organisation with no unique code reads as empty.
            Assert.Equal("", _kit.GetCloudOrgUniqueCode(user.AccessToken, org.OrgId).RetResult);

            // SetCloudOrgUnique sets the code and an id together, while SetCloudOrgUniqueCode
            // replaces only the code.
            Assert.True(_kit.SetCloudOrgUnique(user.AccessToken, org.OrgId, "UC-1", "UID-1").IsSuccess);
            Assert.Equal("UC-1", _kit.GetCloudOrgUniqueCode(user.AccessToken, org.OrgId).RetResult);
            Assert.True(_kit.SetCloudOrgUniqueCode(user.AccessToken, org.OrgId, "UC-2").IsSuccess);
            Assert.Equal("UC-2", _kit.GetCloudOrgUniqueCode(user.AccessToken, org.OrgId).RetResult);

            // A user outside the organisation gets 20123.
            Assert.Equal("20123", _kit.SetCloudOrgUniqueCode(NewUser().AccessToken, org.OrgId, "UC-3").ErrCode);
        }

        [Fact]
        public void J14_DongleNumber()
        {
            CloudOrgDTO org = NewOrg(NewUser());
            // Setting dongle number 87650003 lets QueryCiaInfoByCardNo find this organisation
            // under card C870003.
            Assert.True(_kit.SetCloudOrgDogID(org.OrgId, "87650003").IsSuccess);
            UploadResultDTO found = _kit.QueryCiaInfoByCardNo("C870003");
            Assert.Equal(org.OrgId, found.svrCode);
            Assert.Equal(org.OrgFullName, found.svrName);
        }

        [Fact]
        public void J15_MembersOfAnOrganisation()
        {
            CloudUserDTO owner = NewUser();
            CloudUserDTO other = NewUser();
            CloudOrgDTO org = NewOrg(owner);
            _kit.JoinCloudOrg(org.OrgId, org.OrgFullName, other.UserID);

            // organizationUser returns raw JSON with a users array, where the owner is at index 0
            // and the joined user at index 1.
            string raw = _kit.organizationUser("1", org.OrgId);
            var users = (object[])CloudAppUtility.Deserialize(raw)["users"];
            Assert.Equal(other.UserID, ((Dictionary<string, object>)users[1])["userId"]);
            Assert.Equal(owner.UserID + " " + other.UserID, _kit.organizationUser1("1", org.OrgId, "userId"));
            // organizationUserString wraps each value in single quotes. An unknown field gives
            // null, while an unknown organisation in organizationUser1 gives an empty string.
            Assert.Equal("'" + owner.UserID + "' '" + other.UserID + "'", _kit.organizationUserString("1", org.OrgId, "userId"));

            // With "2" as the first argument the reply is empty.
            Assert.Equal("", _kit.organizationUser("2", org.OrgId));
            Assert.Equal("", _kit.organizationUser1("1", "999", "userId"));
            Assert.Null(_kit.organizationUserString("1", org.OrgId, "noSuchField"));
        }

        [Fact]
        public void J16_AccountNameOfAnOrganisation()
        {
            CloudOrgDTO org = NewOrg(NewUser());
            // The account name is "org" followed by the org id, and an unknown organisation gives
            // an empty string.
            Assert.Equal("org" + org.OrgId, _kit.findOrgAccountByOrgIds(org.OrgId));
            Assert.Equal("", _kit.findOrgAccountByOrgIds("999"));
        }

        [Fact]
        public void SignInErrors()
        {
            CloudUserDTO user = NewUser("right-pass");
            // A wrong password gives 20129 and an unknown identify gives 20119.
            Assert.Equal("20129", _kit.GetCloudUserInfoByPassword(user.Identify, "wrong", false).ErrCode);
            CloudUserDTO nobody = _kit.GetCloudUserInfoByPassword(Unique("x") + "@example.com", "x", false);
            Assert.Equal("20119", nobody.ErrCode);
            Assert.Equal("没有对应的云账号", nobody.ErrDesc);

            // CIAApiHelper throws these same codes in a BusinessException instead of returning
            // them.
            Assert.Equal("20129", Assert.Throws<BusinessException>(() => CIAApiHelper.GetToken(user.Identify, "wrong")).ErrorCode);
            Assert.Equal("20119", Assert.Throws<BusinessException>(() => CIAApiHelper.GetToken(Unique("x") + "@example.com", "x")).ErrorCode);
            // Authentication with a forged third value throws 25004, the same code as a reused
            // auth code.
            Assert.Equal("25004", Assert.Throws<BusinessException>(() => CIAApiHelper.Authentication(user.Identify, "right-pass", "forged")).ErrorCode);

            // two wrong passwords so far; the fifth locks the user out, even with the right one
            for (int i = 0; i < 3; i++)
            {
                _kit.GetCloudUserInfoByPassword(user.Identify, "wrong", false);
            }
            // Once the limit is reached, even the right password is refused with 20024, so this
            // user cannot sign in again within the test.
            CloudUserDTO locked = _kit.GetCloudUserInfoByPassword(user.Identify, "right-pass", false);
            Assert.Equal("20024", locked.ErrCode);
            Assert.Equal("输入密码错误次数太多，请稍后再试", locked.ErrDesc);
            // An identify of 101 characters is refused with 10003.
            Assert.Equal("10003", _kit.GetCloudUserInfoByPassword(new string('a', 101), "x", false).ErrCode);
        }

        [Fact]
        public void RegistrationErrors()
        {
            CloudUserDTO user = NewUser();
            // Asking for a code for an identify that is already registered gives 20103.
            ResultDTO used = _kit.SendRegistCode(user.Identify);
            Assert.Equal("20103", used.ErrCode);
            Assert.Equal("用户的邮箱已经被占用", used.ErrDesc);

            string email = Unique("code") + "@example.com";
            _kit.SendRegistCode(email);
            // Both a code of the wrong form and a code for an identify that never asked for one
            // give 20010.
            Assert.Equal("20010", _kit.RegisterCloudUser(email, "p", "000000x", "n").ErrCode);
            Assert.Equal("20010", _kit.RegisterCloudUser(Unique("nocode") + "@example.com", "p", "123456", "n").ErrCode);
        }

        [Fact]
        public void OrganisationErrors()
        {
            CloudUserDTO owner = NewUser();
            CloudOrgDTO org = NewOrg(owner);
            // Joining the owner again gives 20116. An unknown org gives 20204, and an unknown user
            // id gives 20106, the same code as an unknown token.
            CloudOrgDTO member = _kit.JoinCloudOrg(org.OrgId, org.OrgFullName, owner.UserID);
            Assert.Equal("20116", member.ErrCode);
            Assert.Equal("用户已经在企业中", member.ErrDesc);
            Assert.Equal("20204", _kit.JoinCloudOrg("999", "", owner.UserID).ErrCode);
            Assert.Equal("20106", _kit.JoinCloudOrg(org.OrgId, org.OrgFullName, "999").ErrCode);
            // Each call on unknown org 999 gives 20204.
            Assert.Equal("20204", _kit.SetCloudOrgDogID("999", "87650001").ErrCode);
            Assert.Equal("20204", _kit.SetCloudOrgUniqueCode(owner.AccessToken, "999", "UC").ErrCode);
            Assert.Equal("20204", _kit.GetJoinedCloudUserId("999", owner.UserID).ErrCode);
        }

        [Fact]
        public void WrongAppKeyIsRefused()
        {
            var content = new CSPRequestContent("wrong appKey");
            content.RequestType = HttpRequestTypeEnum.POST;
            content.RelativeUrl = "/special_api/v1/orgExternal/setOrgExternalByApp";
            // A wrong appKey in the URL values is refused with 10006.
            content.UrlDataDic.Add("appKey", "not-the-app");
            content.UrlDataDic.Add("appSecret", string.Empty);
            content.UrlDataDic.Add("orgId", "999");
            content.UrlDataDic.Add("external", "{\"dogNum\":\"1\"}");
            var reply = new CSPRequest(content).ExecuteAndGetResponse();
            Assert.Equal("10006", reply.HbResult["errorCode"]);

            // The same content is reused with the key emptied and a wrong secret, which gives
            // 10007.
            content.UrlDataDic["appKey"] = string.Empty;
            content.UrlDataDic["appSecret"] = "not-the-secret";
            Assert.Equal("10007", new CSPRequest(content).ExecuteAndGetResponse().HbResult["errorCode"]);
        }

        [Fact]
        public void EmptyFieldsAreCheckedLocally()
        {
            // Each call leaves one required value empty and comes back with 4000.
            Assert.Equal("4000", _kit.CreateCloudOrg("t", "", "").ErrCode);
            Assert.Equal("4000", _kit.SetCloudOrgUnique("", "1", "c", "i").ErrCode);
            Assert.Equal("4000", _kit.SetCloudOrgUnique("t", "1", "c", "").ErrCode);
            Assert.Equal("4000", _kit.SetCloudOrgUniqueCode("t", "", "c").ErrCode);
            Assert.Equal("4000", _kit.SetCloudOrgDogID("1", "").ErrCode);
            Assert.Equal("4000", _kit.GetCloudOrgUniqueCode("t", "").ErrCode);
        }
    }
}
