/*
 * Adds two lookups to CSPWebKit that each describe a POST request, send it through CSPRequest to
 * an address from CSPConstant, and map the parsed reply into an UploadResultDTO. Both read the
 * reply's result flag. On success they take fullName and code from value; on failure they take
 * code and msg from error. Any exception becomes a failed DTO with ErrCode 5000 instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UpgradeAccout.DTO;

namespace UpgradeAccout
{
    public partial class CSPWebKit
    {
        /// <summary>
        /// 跟进狗号查找cardno 
        /// </summary>
        /// <param name="dogid">狗号</param>
        /// <returns>获取返回对象</returns>
        public UploadResultDTO ﬁndCardNoBySn(string dogid)
        {
            // The serial number travels as the productSn URL parameter, while appKey and appSecret
            // are sent as headers with empty values.
            CSPRequestContent content = new CSPRequestContent("ﬁndCardNoBySn");
            content.RequestType = HttpRequestTypeEnum.POST;
            content.RelativeUrl = "/internal/v1/cencProductActive/findCardNoBySn";
            content.HeadDataDic.Add("appKey", string.Empty);
            content.HeadDataDic.Add("appSecret", string.Empty);
            content.UrlDataDic.Add("productSn", dogid);
            UploadResultDTO responseDto = new UploadResultDTO();

            // The target is GetSvrUrl, which is empty unless the config file supplies it.
            CSPRequest request = new CSPRequest(CSPConstant.GetSvrUrl, content);
            LoggerAdapter.Info(CSPConstant.GetSvrUrl);
            try
            {
                //execute request and get response
                CSPResponseContent contentResponse = request.ExecuteAndGetResponse();

                // The result entry is lowercased before comparison, so "True" or "TRUE" also count
                // as success, and any other value takes the error branch. A missing result key
                // throws and ends in the catch below.
                responseDto.IsSuccess = contentResponse.HbResult["result"].ToString().ToLower().Equals("true");
                if (responseDto.IsSuccess)
                {
                    // If value is absent or not a dictionary, the as cast gives null and the
                    // indexer throws, so the caller receives an ErrCode 5000 result.
                    var value = contentResponse.HbResult["value"] as Dictionary<string, object>;
                    responseDto.svrName = value["fullName"].ToString();
                    responseDto.svrCode = value["code"].ToString();
                }
                else
                {
                    var value = contentResponse.HbResult["error"] as Dictionary<string, object>;
                    responseDto.ErrCode = value["code"].ToString();
                    responseDto.ErrDesc = value["msg"].ToString();
                    LoggerAdapter.Error(responseDto.ErrCode + "==>" + responseDto.ErrDesc);
                }

                return responseDto;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                responseDto.IsSuccess = false;
                responseDto.isAllowUpload = false;
                // 5000 marks a local failure, such as a network, parsing or missing-key error, as
                // distinct from a code returned by the service. isAllowUpload is set only in this
                // branch.
                responseDto.ErrCode = "5000";
                responseDto.ErrDesc = ex.Message;
                return responseDto;
            }
        }


        /// <summary>
        /// 跟进卡号查找对象信息 
        /// </summary>
        /// <param name="cardNo">卡号</param>
        /// <returns>获取返回对象</returns>
        public UploadResultDTO QueryCiaInfoByCardNo(string cardNo)
        {
            // Unlike the lookup above, this request goes to HkjUrl, and appKey, appSecret and the
            // body are all sent as URL parameters.
            CSPRequestContent content = new CSPRequestContent("QueryCiaInfoByCardNo");
            content.RequestType = HttpRequestTypeEnum.POST;
            content.RelativeUrl = "/special/v2/order/queryCiaInfoByCardNo";
            content.UrlDataDic.Add("appKey", string.Empty);
            content.UrlDataDic.Add("appSecret", string.Empty);
            // Builds a three-line JSON object holding the card number. For example, card A1
            // becomes {, "cardNo":"A1" and } on separate lines, and the result is sent under
            // productSn.
            StringBuilder result = new StringBuilder();
            result.AppendLine("{");
            result.AppendLine("\"cardNo\":\"" + cardNo + "\"");
            result.AppendLine("}");
            content.UrlDataDic.Add("productSn", result.ToString());
            UploadResultDTO responseDto = new UploadResultDTO();

            CSPRequest request = new CSPRequest(CSPConstant.HkjUrl, content);
            LoggerAdapter.Info(CSPConstant.HkjUrl);
            try
            {

                //execute request and get response
                CSPResponseContent contentResponse = request.ExecuteAndGetResponse();

                // Reply handling is the same as in the serial-number lookup, including the 5000
                // fallback.
                responseDto.IsSuccess = contentResponse.HbResult["result"].ToString().ToLower().Equals("true");
                if (responseDto.IsSuccess)
                {
                    var value = contentResponse.HbResult["value"] as Dictionary<string, object>;
                    responseDto.svrName = value["fullName"].ToString();
                    responseDto.svrCode = value["code"].ToString();
                }
                else
                {
                    var value = contentResponse.HbResult["error"] as Dictionary<string, object>;
                    responseDto.ErrCode = value["code"].ToString();
                    responseDto.ErrDesc = value["msg"].ToString();
                    LoggerAdapter.Error(responseDto.ErrCode + "==>" + responseDto.ErrDesc);
                }

                return responseDto;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                responseDto.IsSuccess = false;
                responseDto.isAllowUpload = false;
                responseDto.ErrCode = "5000";
                responseDto.ErrDesc = ex.Message;
                return responseDto;
            }
        }

    }
}
