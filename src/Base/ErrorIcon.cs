/*
 * Four icon levels, valued 0 through 3, Information first.
 */
namespace UpgradeAccout.Base
{
    /// <summary>
    /// 错误图标
    /// </summary>
    public enum ErrorIcon
    {
        Information,
        Warning,
        Error,
        FatalError
    }
}
