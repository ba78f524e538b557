/*
 * Reads values from config\CloudSubscribeConfig.xml beside the assembly; every call loads and
 * parses the whole file again, so edits take effect on the next read.
 */
using System.IO;
using System.Xml;

namespace UpgradeAccout
{
    /// <summary>
    /// 按产品类型读取config\CloudSubscribeConfig.xml中的Product节点
    /// </summary>
    public class CSPConfig
    {
        /// <summary>
        /// 配置中xpath所指节点的值，没有时为空串
        /// </summary>
        private static string Value(string xpath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver stops the loader fetching external DTDs or entities.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(Path.Combine(CSPConstant.GetAssemblyPath(), "config\\CloudSubscribeConfig.xml"));
            XmlNode node = xmlDoc.DocumentElement.SelectSingleNode(xpath);
            return node == null ? string.Empty : node.InnerText.Trim();
        }

        /// <summary>
        /// 取产品类型typeID下名为key的值（AppId、ProductId、Url）
        /// </summary>
        public static string GetConfigValue(int typeID, string key)
        {
            // For typeID 3 and key Url the XPath is Product[@TypeID='3']/Url under the root
            // element; the first match wins.
            return Value("Product[@TypeID='" + typeID + "']/" + key);
        }

        public static string CloudAPIUrl()
        {
            return Value("CloudAPIUrl");
        }
    }
}
