using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Reflection;

namespace UpgradeAccout
{
    public class SubscribeAppConstant
    {
        /// <summary>
        /// Key
        /// </summary>
        private static string _appKey = string.Empty;
        /// <summary>
        /// 密钥
        /// </summary>
        private static string _appSecret = string.Empty;

        /// <summary>
        /// 云平台的用户Id
        /// </summary>
        private static string _clientID = string.Empty;

        /// <summary>
        ///     ClientSecret
        /// </summary>
        private static string _clientSecret = string.Empty;

        /// <summary>
        /// csp的服务器地址
        /// </summary>
        private static string _cSPUrl = string.Empty;

        /// <summary>
        /// 云平台超时
        /// </summary>
        private static int _csptimeOut = 10000;

        /// <summary>
        /// 企业标识码
        /// </summary>
        private static string _originCode = string.Empty;

        static SubscribeAppConstant()
        {
            _appKey = "YOUR_APP_KEY";//查找云平台的appID
            
            _appSecret = "YOUR_APP_SECRET";//查找云平台的appSecret
           
            _clientID = "YOUR_CLIENT_ID";

            _clientSecret = "YOUR_CLIENT_SECRET";

            _cSPUrl = "http://cia.cloud.example";

            _originCode = "";

            _csptimeOut = 10000;

            LoadConfig();
        }

        private static string GetAssemblyPath()
        {
            string location = Assembly.GetExecutingAssembly().Location;
            string[] path = location.Split('\\');
            string exePath = "";

            for (int i = 0; i < path.Length - 1; i++)
            {
                exePath += path[i] + "\\";
            }

            return exePath;

        }

        private static void LoadConfig()
        {
            try
            {
                var assemblyPath = Path.Combine(GetAssemblyPath(), "config\\CloudSubscribeConfig.xml");

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                var configBuilder = new StringBuilder(256);
                using (var reader = new StreamReader(assemblyPath, Encoding.GetEncoding("GB2312")))
                {
                    string lineContent;
                    while ((lineContent = reader.ReadLine()) != null)
                    {
                        configBuilder.Append(lineContent);
                    }
                }
                xmlDoc.LoadXml(configBuilder.ToString());
                configBuilder = null;
                XmlElement root = xmlDoc.DocumentElement;
                XmlNodeList xl = root.ChildNodes;
                foreach (XmlNode node in xl)
                {
                    if (string.IsNullOrEmpty(node.InnerText))
                    {
                        continue;
                    }

                    if (node.Name.Equals("AppKey", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _appKey = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("AppSecret", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _appSecret = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("ClientId", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _clientID = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("ClientSecret", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _clientSecret = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("CloudUrl", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _cSPUrl = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("RequestTimeOut", StringComparison.CurrentCultureIgnoreCase))
                    {
                        int.TryParse(node.InnerText.Trim(), out _csptimeOut);
                    }

                    if (node.Name.Equals("OriginCode", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _originCode = node.InnerText.Trim();
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                return;
            }
        }

        /// <summary>
        ///     Gets the app key.
        /// </summary>
        /// <value>The app key.</value>
        public static string AppKey
        {
            get
            {
                return _appKey;
            }
        }

        /// <summary>
        ///     Gets the app secret.
        /// </summary>
        /// <value>The app secret.</value>
        public static string AppSecret
        {
            get
            {
                return _appSecret;
            }
        }

        /// <summary>
        /// ClientID
        /// </summary>
        public static string ClientID
        {
            get
            {
                return _clientID;
            }
        }

        /// <summary>
        /// ClientSecret
        /// </summary>
        public static string ClientSecret
        {
            get
            {
                return _clientSecret;
            }
        }

        /// <summary>
        /// Gets the CSPUrl.
        /// </summary>
        /// <value>The CSPUrl.</value>
        public static string CSPUrl
        {
            get
            {
                return _cSPUrl;
            }
        }

        /// <summary>
        /// CSP超时
        /// </summary>
        public static int CSPTimeOut
        {
            get
            {
                return _csptimeOut;
            }
        }

        public static string OriginCode
        {
            get
            {
                return _originCode;
            }
        }
    }
}
