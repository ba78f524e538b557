/*
 * Holds one reply from CSPRequest: the raw text, the parsed Hashtable, a success flag and an error
 * code, all read-only after construction.
 */
using System.Collections;

namespace UpgradeAccout
{
    /// <summary>
    /// 云应用请求返回类
    /// </summary>
    public class CSPResponseContent
    {
        public string StrResult
        {
            get { return _strResult; }
        }

        public Hashtable HbResult
        {
            get { return _hbResult; }
        }

        /// <summary>
        /// Reflects only the constructor argument, not the reply. CSPRequest passes true whenever
        /// parsing succeeds.
        /// </summary>
        public bool IsSuccess
        {
            get { return _isSuccess; }
        }

        public string ErrorCode
        {
            get { return _errorCode; }
        }

        private string _strResult = string.Empty;
        private Hashtable _hbResult = null;
        private bool _isSuccess = false;
        private string _errorCode = string.Empty;


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="result"></param>
        /// <param name="hb"></param>
        /// <param name="isSuccess"></param>
        /// <param name="errorCode"></param>
        public CSPResponseContent(string result, Hashtable hb, bool isSuccess, string errorCode)
        {
            _strResult = result;
            _hbResult = hb;
            _errorCode = errorCode;
            _isSuccess = isSuccess;

        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="result"></param>
        public CSPResponseContent(string result)
        {
            // Leaves HbResult null, IsSuccess false and ErrorCode empty. CSPRequest uses this form
            // when the reply text cannot be parsed.
            _strResult = result;
        }
    }
}
