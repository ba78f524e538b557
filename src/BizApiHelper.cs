/*
 * Exposes CSPConstant.GetSvrUrl as Url, read again on every access.
 */
namespace UpgradeAccout
{
    /// <summary>
    /// 合作伙伴服务，与GetSvrName访问的是同一服务
    /// </summary>
    public class BizApiHelper
    {
        public static string Url
        {
            get { return CSPConstant.GetSvrUrl; }
        }
    }
}
