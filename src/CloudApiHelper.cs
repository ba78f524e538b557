/*
 * Holds process-wide cloud API settings: a static constructor sets the app key and the URL read
 * from CSPConfig, then points one shared HttpApiCaller at that URL.
 */
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Data.Common;

namespace UpgradeAccout
{
    public class CloudApiHelper
    {
        public static List<string> _cloudErrList;
        private static HttpApiCaller _httpCaller = null;

        public static string CloudUrl
        {
            get;
            private set;
        }

        public static string AppKey
        {
            get;
            private set;
        }

        static CloudApiHelper()
        {
            AppKey = "YOUR_APP_KEY";
            CloudUrl = CSPConfig.CloudAPIUrl();
            _httpCaller = new HttpApiCaller();
            // CloudUrl is assigned first so the shared caller gets the configured URL rather than
            // null.
            _httpCaller.ApiUrl = CloudUrl;
        }
    }
}
