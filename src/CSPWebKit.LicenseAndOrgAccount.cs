/*
 * Reads a license file from the product's install directory, decrypts its first segment with an
 * RSA public key and takes the card number and key from the JSON inside. It also asks the org
 * service which account belongs to a list of organization ids. ReadLicense builds the path from a
 * registry value, reads the file under the shared _obj lock, and passes the text to CloudDecrypto.
 * An empty decryption result yields an empty LicenseInfo. findOrgAccountByOrgIds sends a POST
 * through CSPRequest, and every failure is logged and turned into an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using System.Management;
using UpgradeAccout.Base;
using UpgradeAccout.DTO;
using Microsoft.Win32;

namespace UpgradeAccout
{
    /// <summary>
    /// 云生态账户密码方式方法封装
    /// </summary>
    public partial class CSPWebKit
    {
        /// <summary>
        /// Set by ReadLicense to the string form of the file's last write time, and null until
        /// ReadLicense has run.
        /// </summary>
        public string LicenseFileLastWriteTime { get; private set; }

        /// <summary>
        /// 获取license.lanmeria中的卡号和助记类，用于调用分享服务接口
        /// </summary>
        /// <returns></returns>
        public LicenseInfo ReadLicense()
        {
            // The registry value gets "\\DESKTOP\\" appended, so the directory path ends in a
            // separator and Path.Combine below only has to add the file name.
            string install = RegistryData.GetRegistryData(Registry.LocalMachine, "SOFTWARE\\SELSARO\\WF\\V8.520\\Install", "CurrentInstPath") + "\\DESKTOP\\";   
            string buffer;
            LicenseInfo licenseInfo = new LicenseInfo();
            try
            {
                StringBuilder content = new StringBuilder();
                // Adds the file name only when the registry value does not already contain it.
                if (!install.Contains("license.lanmeria"))
                {
                    install = Path.Combine(install,"license.lanmeria");
                }
                FileInfo fileinfo = new FileInfo(install);
                // Read before the File.Exists check, so it is assigned even when the file is
                // missing.
                LicenseFileLastWriteTime = fileinfo.LastWriteTime.ToString();
                if (File.Exists(install))
                {
                    string str = string.Empty;
                    // Serializes reads among callers that share _obj, while FileShare.ReadWrite
                    // lets the read go ahead when another handle has the file open for writing.
                    lock (_obj)
                    {
                        using (FileStream stream = new FileStream(install, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (StreamReader reader1 = new StreamReader(stream, Encoding.UTF8))
                            {
                                str = reader1.ReadToEnd();
                            }
                        }
                    }
                    // Only the text before the first "@@@@" is decrypted, and content without the
                    // delimiter is used whole. An empty file gives "", which CloudDecrypto returns
                    // unchanged, so an empty LicenseInfo comes back.
                    var arr = str.Split(new string[] { "@@@@" }, StringSplitOptions.None);
                    buffer = CloudDecrypto(arr[0]);
                    // Any failure in this block, including rethrown JSON errors and dynamic member
                    // lookups, is logged and rewrapped as BusinessException "1009". The outer
                    // catch logs that and swallows it, so the caller gets an empty LicenseInfo.
                    try
                    {
                        if (string.IsNullOrEmpty(buffer))
                        {
                            return licenseInfo;
                        }
                        else
                        {
                            dynamic d = null;
                            try
                            {
                                d = JSONParser.Dynamic(buffer);
                            }
                            catch (Exception pe)
                            {
                                BusinessException be = new BusinessException("1007", "license内容json反序列化出错", "", "");
                                throw pe;
                            }
                            licenseInfo.CardNo = d.cardNo;
                            licenseInfo.CDKey = d.cdKey;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerAdapter.Error("解析授权内容异常", ex);
                        throw new BusinessException("1009","解析授权内容异常", "", "");
                    }
                }
            }
            catch (BusinessException ex)
            {
                // Only BusinessException is caught, so other errors raised before the inner try,
                // such as an IOException while opening the file, propagate to the caller.
                LoggerAdapter.Error("解析授权内容异常", ex);
            }
            return licenseInfo;
        }

        /// <summary>
        /// 解密license中内容
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string CloudDecrypto(string str)
        {
            // Returning null or empty unchanged lets ReadLicense's IsNullOrEmpty check treat it as
            // no license.
            if (string.IsNullOrEmpty(str))
                return str;

            try
            {
                byte[] byMod = Convert.FromBase64String(CSPConstant.RSA_M);//取得公钥的模 Modulus
                byte[] byExp = Convert.FromBase64String("AQAB");//取得公钥的指数 Exponent

                byte[] encData = Convert.FromBase64String(str);

                string result = Encoding.UTF8.GetString(UpgradeAccout.RSA.DecryptByPublicKey(encData, byMod, byExp));
                LoggerAdapter.Info("解密license内容成功");
                return result;
            }
            catch (Exception e)
            {
                LoggerAdapter.Error("授权文件内容异常，解密出错", e);
                return "";
            }

        }

        /// <summary>
        /// 根据组织Id获取组织所关联的账号
        /// </summary>
        /// <returns></returns>
        public string findOrgAccountByOrgIds(string orgIds)
        {
            try
            {
                // 创建请求包
                CSPRequestContent requestContent = new CSPRequestContent("findOrgAccountByOrgIds");

                requestContent.RequestType = HttpRequestTypeEnum.POST;
                requestContent.RelativeUrl = "/special_api/v1/org/findOrgAccountByOrgIds";

                // 构造UrlData
                requestContent.UrlDataDic.Add("appKey", string.Empty);
                // appKey and appSecret are sent as empty strings, while orgIds is passed through
                // exactly as the caller gave it.
                requestContent.UrlDataDic.Add("appSecret", string.Empty);
                requestContent.UrlDataDic.Add("orgIds", orgIds);

                ResultDTO errorResult = new ResultDTO();

                // 获取的用户账号
                object loginName = null;

                // 创建请求对象
                CSPRequest cspRequest = new CSPRequest(requestContent);

                // 发送消息包
                CSPResponseContent responseContent = cspRequest.ExecuteAndGetResponse();
                // 保存返回
                dynamic result = JSONParser.Dynamic(responseContent.StrResult);

                if (result.result == true)
                {
                    if (result.orgAccounts != null)
                    {
                        var orgAccounts = result.orgAccounts;
                        // Each element is cast to Dictionary<string, object>, and a cast failure
                        // reaches the outer catch. The method returns the orgAccount of the first
                        // entry that has that key. If no entry has it, the loop ends and the
                        // method falls through to the final return "".
                        foreach (Dictionary<string, object> org in orgAccounts)
                        {
                            if (org.ContainsKey("orgAccount"))
                            {
                                org.TryGetValue("orgAccount",out loginName);
                                return loginName.ToString();
                            }
                        }
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    // The code comes from responseContent.HbResult, not from the parsed result,
                    // and unlisted codes take the default text. For example, "10006" is logged as
                    // "10006:APPKEY 错误".
                    errorResult.ErrCode = responseContent.HbResult["errorCode"].ToString();
                    switch (errorResult.ErrCode)
                    {
                        case "10001":
                            errorResult.ErrDesc = "格式错误";
                            break;
                        case "10004":
                            errorResult.ErrDesc = "非空参数为空的错误";
                            break;
                        case "10005":
                            errorResult.ErrDesc = "JSON参数格式错误";
                            break;
                        case "10006":
                            errorResult.ErrDesc = "APPKEY 错误";
                            break;
                        case "10007":
                            errorResult.ErrDesc = "APPSECRET错误";
                            break;
                        case "10010":
                            errorResult.ErrDesc = "不支持的Accept类型";
                            break;
                        case "50000":
                            errorResult.ErrDesc = "服务器内部异常";
                            break;
                        default:
                            errorResult.ErrDesc = "服务器内部错误";
                            break;
                    }
                    LoggerAdapter.Info("用户授权接口findOrgAccountByOrgIds获取内容:"+ errorResult.ErrCode +":"+ errorResult.ErrDesc);
                    return "";
                }
            }
            catch (Exception ex)
            {
                // Network, parsing and cast failures all end here and yield "", so callers cannot
                // tell a failure apart from an org with no account.
                LoggerAdapter.Error(ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Every read of this property builds a new HttpApiCaller aimed at CSPConstant.HkjDomain,
        /// and no instance is kept between reads.
        /// </summary>
        private static HttpApiCaller _httpCaller
        {
            get
            {
                HttpApiCaller caller = new HttpApiCaller();
                caller.ApiUrl = CSPConstant.HkjDomain;
                return caller;
            }
        }

    }
}
