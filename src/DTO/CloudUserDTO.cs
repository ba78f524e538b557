namespace UpgradeAccout.DTO
{
    /// <summary>
    /// 云端账户信息
    /// </summary>
    public class CloudUserDTO:ResultDTO
    {
        /// <summary>
        /// 企业云用户ID
        /// </summary>
        public string UserID = string.Empty;

        /// <summary>
        /// 用户唯一标识
        /// </summary>
        public string Identify = string.Empty;

        /// <summary>
        /// 访问Token
        /// </summary>
        public string AccessToken = string.Empty;

    }
}
