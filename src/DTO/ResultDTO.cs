namespace UpgradeAccout.DTO
{
    /// <summary>
    /// This is the base type for every cloud call result. A new instance reads as failed until
    /// IsSuccess is set.
    /// </summary>
    public class ResultDTO
    {
        /// <summary>
        /// 是否调用成功，true=成功，false=失败
        /// </summary>
        public bool IsSuccess = false;
        /// <summary>
        /// 调用结果
        /// </summary>
        public string RetResult = string.Empty;
        /// <summary>
        /// 错误代码，IM确定的
        /// </summary>
        public string ErrCode = string.Empty;
        /// <summary>
        /// 错误描述
        /// </summary>
        public string ErrDesc = string.Empty;
    }

}
