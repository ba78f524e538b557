/*
 * Holds process-wide cloud platform settings in static fields. The static constructor first
 * assigns built-in defaults and then calls LoadConfig, which overlays values read from
 * config\CloudSubscribeConfig.xml beside the executing assembly. Callers read the settings through
 * static getters, and only CSPTimeOut can also be set at run time. Because all state is static and
 * filled during type initialization, the first access to any static property or method triggers
 * the file read. A missing or unreadable file is logged and leaves the defaults in place.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Reflection;

namespace UpgradeAccout
{
    public class CSPConstant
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
        private static string _cspUrl = string.Empty;

        /// <summary>
        /// 云平台超时
        /// </summary>
        private static int _cspTimeOut = 10000;

        /// <summary>
        /// 企业标识码
        /// </summary>
        private static string _originCode = string.Empty;

        /// <summary>
        /// 各服务地址与产品标识，取自config\CloudSubscribeConfig.xml
        /// </summary>
        private static string _appID = string.Empty;
        /// <summary>
        /// These service addresses and product identifiers get no built-in default, so each stays
        /// an empty string unless the config file supplies a matching element with non-empty text.
        /// </summary>
        private static string _productID = string.Empty;
        private static string _zybProductID = string.Empty;
        private static string _cspDownLoadUrl = string.Empty;
        private static string _pelvovoUrl = string.Empty;
        private static string _hkjDomain = string.Empty;
        private static string _hkjUrl = string.Empty;
        private static string _partnerUrl = string.Empty;
        private static string _getSvrUrl = string.Empty;
        private static string _newHkjUril = string.Empty;
        private static string _accountingUrl = string.Empty;
        private static string _loginHkjUrl = string.Empty;
        private static string _loginHjkCallBackUrl = string.Empty;

        /// <summary>
        /// 授权文件与购买验证码所用公钥的模（Base64），指数为AQAB
        /// </summary>
        public const string RSA_M = "6h8jEZ/KUlM4hdjXGZIpYJOXJGDgCEla7Vs5QjKnEgHPAU0KGPN5T1ZUTm/otfXk8BHArbdj8wDpUdqllVArrIyd7BM6ifLQ16OySHWHFLcjiooqsx0UV4sYapT3qH6Nq5dUWQLz1lf/WLdubT7yM6LY+pCjQgLV+9UhV0vN6hE=";

        /// <summary>
        /// Runs once, before the first use of any static property or method; the constant is not
        /// included because it is inlined where it is used. LoadConfig is called last, so any
        /// non-empty value in the file replaces the defaults assigned here.
        /// </summary>
        static CSPConstant()
        {
            _appKey = "YOUR_APP_KEY";//查找云平台的appID
            
            _appSecret = "YOUR_APP_SECRET";//查找云平台的appSecret
           
            _clientID = "YOUR_CLIENT_ID";

            _clientSecret = "YOUR_CLIENT_SECRET";

            _cspUrl = "http://cia.cloud.example";

            // The origin code stays empty unless the config file provides an OriginCode element.
            _originCode = "";

            // Repeats the field initializer's value, so the timeout is 10000 before the file is
            // read.
            _cspTimeOut = 10000;

            LoadConfig();
        }

        /// <summary>
        /// Returns the folder of the executing assembly with a trailing backslash, built by
        /// splitting its location on '\\' and rejoining every segment except the last. For example,
        /// C:\App\bin\Tool.dll gives C:\App\bin\. Only backslashes are recognised as separators: a
        /// location with no backslash, including an empty one, yields "", and the later
        /// Path.Combine then gives a path relative to the current directory.
        /// </summary>
        internal static string GetAssemblyPath()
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

        /// <summary>
        /// Public, so it can be called again to re-read the file. Each call overwrites only the
        /// fields whose element is present with non-empty text, so defaults and values from earlier
        /// calls otherwise persist.
        /// </summary>
        public static void LoadConfig()
        {
            try
            {
                // The relative part uses a backslash, matching the Windows-style folder returned
                // by GetAssemblyPath.
                var assemblyPath = Path.Combine(GetAssemblyPath(), "config\\CloudSubscribeConfig.xml");

                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver stops the document from fetching external entities or DTDs while
                // parsing.
                xmlDoc.XmlResolver = null;
                var configBuilder = new StringBuilder(256);
                // The file is decoded as GB2312, and its lines are appended with no separator, so
                // line breaks inside element text disappear before parsing; a value split across
                // two lines is joined with no space between the parts.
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
                // Only direct children of the root element are examined, and names are matched
                // case-insensitively under the current culture. If an element appears twice, the
                // later one wins because each match overwrites the field.
                foreach (XmlNode node in xl)
                {
                    // Empty elements are skipped so they keep the current value rather than
                    // clearing it. Whitespace-only text is not skipped, and after Trim it stores
                    // an empty string.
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
                        _cspUrl = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("RequestTimeOut", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // A value that is not a whole number leaves the timeout as it was.
                        int timeOut;
                        // Zero and negative numbers parse successfully and are stored as given.
                        if (int.TryParse(node.InnerText.Trim(), out timeOut))
                        {
                            _cspTimeOut = timeOut;
                        }
                    }

                    if (node.Name.Equals("AppID", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _appID = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("ProductID", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _productID = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("ZybProductID", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _zybProductID = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("CSPDownLoadUrl", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _cspDownLoadUrl = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("PelvovoUrl", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _pelvovoUrl = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("HkjDomain", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _hkjDomain = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("HkjUrl", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _hkjUrl = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("PartnerUrl", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _partnerUrl = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("GetSvrUrl", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _getSvrUrl = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("NewHkjUril", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _newHkjUril = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("AccountingUrl", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _accountingUrl = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("LoginHkjUrl", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _loginHkjUrl = node.InnerText.Trim();
                    }

                    if (node.Name.Equals("LoginHjkCallBackUrl", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _loginHjkCallBackUrl = node.InnerText.Trim();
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
                // Any failure, such as a missing file, an unknown encoding or malformed XML, is
                // logged and not rethrown, so type initialization still completes. The fields keep
                // whatever values they held when the failure occurred.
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
                return _cspUrl;
            }
        }

        /// <summary>
        /// CSP超时
        /// </summary>
        public static int CSPTimeOut
        {
            get
            {
                return _cspTimeOut;
            }
            // Changes the shared timeout for every later reader. A later LoadConfig call with a
            // numeric RequestTimeOut element overwrites it.
            set
            {
                _cspTimeOut = value;
            }
        }

        public static string OriginCode
        {
            get
            {
                return _originCode;
            }
        }
    

        public static string AppID
        {
            get
            {
                return _appID;
            }
        }

        public static string ProductID
        {
            get
            {
                return _productID;
            }
        }

        public static string ZybProductID
        {
            get
            {
                return _zybProductID;
            }
        }

        public static string CSPDownLoadUrl
        {
            get
            {
                return _cspDownLoadUrl;
            }
        }

        public static string PelvovoUrl
        {
            get
            {
                return _pelvovoUrl;
            }
        }

        public static string HkjDomain
        {
            get
            {
                return _hkjDomain;
            }
        }

        public static string HkjUrl
        {
            get
            {
                return _hkjUrl;
            }
        }

        public static string PartnerUrl
        {
            get
            {
                return _partnerUrl;
            }
        }

        public static string GetSvrUrl
        {
            get
            {
                return _getSvrUrl;
            }
        }

        public static string NewHkjUril
        {
            get
            {
                return _newHkjUril;
            }
        }

        public static string AccountingUrl
        {
            get
            {
                return _accountingUrl;
            }
        }

        public static string LoginHkjUrl
        {
            get
            {
                return _loginHkjUrl;
            }
        }

        public static string LoginHjkCallBackUrl
        {
            get
            {
                return _loginHjkCallBackUrl;
            }
        }
    }
}
