/*
 * Calls two HTTP endpoints on the CSPConstant.HkjDomain host through CSPRequest. One reads an
 * organization's book list and picks a tenant; the other uploads a zip file as multipart form
 * data. Each method builds a CSPRequestContent with app-code, domain-name and token headers plus
 * URL parameters, executes it, and maps the response or any exception into an UploadResultDTO.
 * Failures set IsSuccess to false, with ErrCode "5000" unless the server's own code is read. The
 * two methods share no state.
 */
using System;
using System.IO;
using System.Text;
using UpgradeAccout.Base;
using UpgradeAccout.DTO;

namespace UpgradeAccout
{
	public partial class CSPWebKit
	{
		/// <summary>
		/// Only the enterpriseId goes into the query string. The token and organization account
		/// travel as headers.
		/// </summary>
		public UploadResultDTO getOrgBookList(string orgAccount, string token, string enterpriseId, string bookId = "")
		{
			CSPRequestContent requestContent = new CSPRequestContent("getOrgBookList")
			{
				RequestType = HttpRequestTypeEnum.GET,
				RelativeUrl = "/datatransfer/openAccess/userBook/getOrgBookList"
			};
			requestContent.HeadDataDic.Add("Content-Type", "application/json");
			requestContent.HeadDataDic.Add("app-code", "accounting");
			requestContent.HeadDataDic.Add("domain-name", orgAccount);
			requestContent.HeadDataDic.Add("token", token);
			requestContent.UrlDataDic.Add("enterpriseId", enterpriseId);
			UploadResultDTO result = new UploadResultDTO();
			CSPRequest cspRequest = new CSPRequest(CSPConstant.HkjDomain, requestContent);
			try
			{
				CSPResponseContent responseContent = cspRequest.ExecuteAndGetResponse(false);
				dynamic obj = JSONParser.Dynamic(responseContent.StrResult);
				if (obj != null)
				{
					// The first element's tenant id is the fallback result. If the parsed list is
					// empty, this indexing throws, and the catch returns error 5000 with that
					// message.
					dynamic first = JSONParser.Dynamic(obj[0].tenant.ToString());
					result.RetResult = first.id.ToString();
					result.IsSuccess = true;
					// Every element flagged isDefault overwrites RetResult with "id,code", so the
					// last default wins. For example, tenants A (not default) and B (default) give
					// B's id and code joined by a comma. With no default, the result is A's id
					// alone, without a code.
					foreach (dynamic current in obj)
					{
						if (current.isDefault == true)
						{
							dynamic tenant = JSONParser.Dynamic(current.tenant.ToString());
							result.RetResult = tenant.id.ToString() + "," + tenant.code.ToString();
						}
					}
					return result;
				}
				// A null parse result is reported as a generic interface-call error.
				result.IsSuccess = false;
				result.ErrCode = "5000";
				result.ErrDesc = "调用接口出错";
				return result;
			}
			catch (Exception ex)
			{
				LoggerAdapter.Error(ex.Message, ex);
				result.IsSuccess = false;
				result.ErrCode = "5000";
				result.ErrDesc = ex.Message;
				return result;
			}
		}

		public UploadResultDTO UpLoadTenant(string filePath, string filename, string orgAccount, string token, string bookId, string orgId, bool autoMatic = false)
		{
			CSPRequestContent requestContent = new CSPRequestContent("UpLoadTenant")
			{
				RequestType = HttpRequestTypeEnum.POST,
				RelativeUrl = "/datatransfer/uploadTenant"
			};
			byte[] fileBytes;
			// The whole file is read into memory; the Int32 conversion throws for files of 2 GB or
			// more, before the try block, so that exception reaches the caller, and the file is
			// closed either way.
			using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				fileBytes = new byte[fileStream.Length];
				fileStream.Read(fileBytes, 0, Convert.ToInt32(fileStream.Length));
			}
			// The same boundary appears in the Content-Type header, the part header and the
			// closing line. The closing line ends with "--" to mark the end of the body.
			string boundary = "----WebKitFormBoundaryx6JVWzdLb3oquom0";
			string newLine = "\r\n";
			string contentType = "multipart/form-data; boundary=" + boundary + newLine;
			string head = "--" + boundary + newLine + "Content-Disposition: form-data; name=\"file\"; filename=\"" + filename + "\"" + newLine + "Content-Type: application/zip" + newLine + newLine;
			string tail = newLine + "--" + boundary + "--" + newLine;
			// The GB18030 string is used only to fill PostDataDic; SetMultipartBody below receives
			// the raw bytes with the same header and trailer, so the zip bytes have an unconverted
			// path as well.
			string body = head + Encoding.GetEncoding("GB18030").GetString(fileBytes) + tail;
			requestContent.PostDataDic.Add("file", body);
			requestContent.HeadDataDic.Add("Content-Type", contentType);
			requestContent.HeadDataDic.Add("app-code", "accounting");
			requestContent.HeadDataDic.Add("domain-name", orgAccount);
			requestContent.HeadDataDic.Add("token", token);
			requestContent.HeadDataDic.Add("Accept", "*/*");
			requestContent.HeadDataDic.Add("Accept-Encoding", "gzip, deflate");
			requestContent.HeadDataDic.Add("Accept-Language", "zh-CN,zh;q=0.9");
			requestContent.HeadDataDic.Add("book-id", bookId);
			requestContent.UrlDataDic.Add("orgId", orgId);
			// autoMatic is sent only when true, as "true". When false, the parameter is left out
			// entirely.
			if (autoMatic)
			{
				requestContent.UrlDataDic.Add("autoMatic", autoMatic.ToString().ToLower());
			}
			UploadResultDTO result = new UploadResultDTO();
			CSPRequest cspRequest = new CSPRequest(CSPConstant.HkjDomain, requestContent);
			LoggerAdapter.Info(CSPConstant.HkjDomain);
			// The raw multipart body is attached after the request is constructed and before it is
			// executed.
			cspRequest.SetMultipartBody(head, tail, fileBytes);
			try
			{
				cspRequest.tag = true;
				CSPResponseContent responseContent = cspRequest.ExecuteAndGetResponse(true);
				// A response containing taskId counts as success. Otherwise code and msg are read;
				// if either key is absent, the exception falls into the catch and becomes error
				// 5000.
				if (responseContent.HbResult.Contains("taskId"))
				{
					result.IsSuccess = true;
					result.RetResult = responseContent.HbResult.ToString();
					result.taskId = responseContent.HbResult["taskId"].ToString();
				}
				else
				{
					result.IsSuccess = false;
					result.ErrCode = responseContent.HbResult["code"].ToString();
					result.ErrDesc = responseContent.HbResult["msg"].ToString();
					LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
				}
				return result;
			}
			catch (Exception ex)
			{
				LoggerAdapter.Error(ex.Message, ex);
				result.IsSuccess = false;
				result.ErrCode = "5000";
				result.ErrDesc = ex.Message;
				return result;
			}
		}
	}
}
