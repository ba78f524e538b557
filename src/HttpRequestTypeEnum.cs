/*
 * Declares four HTTP method names, valued 0 through 3 as listed.
 */
namespace UpgradeAccout
{
    /// <summary>
    /// 请求类型
    /// </summary>
    public enum HttpRequestTypeEnum
    {
        GET,
        POST,
        PUT,
        DELETE
    }
}
