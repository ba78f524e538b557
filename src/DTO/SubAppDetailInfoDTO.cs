using System;

namespace UpgradeAccout.DTO
{
    /// <summary>
    /// This holds product licence details returned by the cloud call. Its dates and status are kept
    /// as raw strings with no parsing.
    /// </summary>
    public class SubAppDetailInfoDTO : ResultDTO
    {
        /// <summary>
        /// 产品ID
        /// </summary>
        public string AppId = string.Empty;
        
        /// <summary>
        /// 产品名称
        /// </summary>
        public string AppName = string.Empty;

        /// <summary>
        /// 序列号
        /// </summary>
        public string License = string.Empty;

        /// <summary>
        /// 有效期开始
        /// </summary>
        public string StartDate = string.Empty;

        /// <summary>
        /// 有效期结束
        /// </summary>
        public string EndDate = string.Empty;

        /// <summary>
        /// 状态
        /// </summary>
        public string Status = string.Empty;

        /// <summary>
        /// 类型
        /// </summary>
        public string Type = string.Empty;

        /// <summary>
        /// 认证类型
        /// </summary>
        public string AuthenticationType = string.Empty;

        /// <summary>
        /// 版本号
        /// </summary>
        public string Version = string.Empty;
        
    }
}
