using System.IO;
using System.Xml;

namespace UpgradeAccout
{
    /// <summary>
    /// 按产品类型读取config\CloudSubscribeConfig.xml中的Product节点
    /// </summary>
    public class CSPConfig
    {
        private static XmlElement LoadRoot()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(Path.Combine(CSPConstant.GetAssemblyPath(), "config\\CloudSubscribeConfig.xml"));
            return xmlDoc.DocumentElement;
        }

        /// <summary>
        /// 取产品类型typeID下名为key的值（AppId、ProductId、Url），没有时为空串
        /// </summary>
        public static string GetConfigValue(int typeID, string key)
        {
            XmlNode node = LoadRoot().SelectSingleNode("Product[@TypeID='" + typeID + "']/" + key);
            return node == null ? string.Empty : node.InnerText.Trim();
        }

        public static string CloudAPIUrl()
        {
            XmlNode node = LoadRoot().SelectSingleNode("CloudAPIUrl");
            return node == null ? string.Empty : node.InnerText.Trim();
        }
    }
}
