using System;
using UpgradeAccout;
using UpgradeAccout.DTO;

// Signs in to the cloud stand-in with its seeded user, lists the user's organisations, creates one,
// sets its unique code and reads it back; then shows a mistake the library checks for.
class Program
{
    static void Main()
    {
        UpgradeAccout.Log.LogManager.useConsoleOut = false;
        var kit = new CSPWebKit();

        CloudUserDTO user = kit.GetCloudUserInfoByPassword("demo@example.com", "demo123", false);
        Console.WriteLine("Signed in: " + user.IsSuccess + ", user " + user.UserID + (user.IsSuccess ? "" : ", error " + user.ErrCode + " " + user.ErrDesc));
        if (!user.IsSuccess)
        {
            return;
        }

        Console.WriteLine("Organisations: [" + kit.GetCloudOrgList(user.AccessToken).RetResult.Replace("\r", " ").Replace("\n", "; ") + "]");

        CloudOrgDTO org = kit.CreateCloudOrg(user.AccessToken, "示例企业" + DateTime.Now.ToString("yyyyMMddHHmmss"), "");
        Console.WriteLine("Created: " + org.OrgId + " " + org.OrgFullName);

        kit.SetCloudOrgUniqueCode(user.AccessToken, org.OrgId, "UC-" + org.OrgId);
        Console.WriteLine("Unique code read back: " + kit.GetCloudOrgUniqueCode(user.AccessToken, org.OrgId).RetResult);
        Console.WriteLine("Organisations now: [" + kit.GetCloudOrgList(user.AccessToken).RetResult.Replace("\r", " ").Replace("\n", "; ") + "]");

        CloudOrgDTO empty = kit.CreateCloudOrg(user.AccessToken, "", "");
        Console.WriteLine("An empty name: " + empty.IsSuccess + ", error " + empty.ErrCode + " " + empty.ErrDesc);
    }
}
