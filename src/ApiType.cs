/*
 * Declares four API kinds, valued 0 through 3 in declaration order.
 */
namespace UpgradeAccout
{
    /// <summary>
    /// 接口类型，决定CSPRequest如何组织POST数据
    /// </summary>
    public enum ApiType
    {
        GZQ,
        HKJ,
        HKJCXB,
        PELVOVO
    }
}
