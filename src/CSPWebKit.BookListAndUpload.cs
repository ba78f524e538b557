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
		/// bookId is accepted but not sent.
		/// </summary>
		public UploadResultDTO getOrgBookList(string orgAccount, string token, string enterpriseId, string bookId = "")
		{
			CSPRequestContent cSPRequestContent = new CSPRequestContent("getOrgBookList")
			{
				RequestType = HttpRequestTypeEnum.GET,
				RelativeUrl = "/datatransfer/openAccess/userBook/getOrgBookList"
			};
			cSPRequestContent.HeadDataDic.Add("Content-Type", "application/json");
			cSPRequestContent.HeadDataDic.Add("app-code", "accounting");
			cSPRequestContent.HeadDataDic.Add("domain-name", orgAccount);
			cSPRequestContent.HeadDataDic.Add("token", token);
			cSPRequestContent.UrlDataDic.Add("enterpriseId", enterpriseId);
			UploadResultDTO uploadResultDTO = new UploadResultDTO();
			CSPRequest cSPRequest = new CSPRequest(CSPConstant.HkjDomain, cSPRequestContent);
			try
			{
				CSPResponseContent cSPResponseContent = cSPRequest.ExecuteAndGetResponse(false);
				dynamic obj = JSONParser.Dynamic(cSPResponseContent.StrResult);
				// A null parse result is reported as a call failure with code 5000 rather than
				// thrown.
				if (obj != null)
				{
					// Falls back to the first entry's tenant id when no entry is marked default;
					// an empty array makes obj[0] throw, which the catch reports as code 5000.
					dynamic first = JSONParser.Dynamic(obj[0].tenant.ToString());
					uploadResultDTO.RetResult = (string)first.id.ToString();
					uploadResultDTO.IsSuccess = true;
					foreach (dynamic current in (System.Collections.IEnumerable)obj)
					{
						if (current.isDefault == true)
						{
							dynamic tenant = JSONParser.Dynamic(current.tenant.ToString());
							// A default entry returns "id,code", while the fallback returns the id
							// alone, so callers must accept both shapes. If several entries are
							// default, the last one wins.
							uploadResultDTO.RetResult = (string)(tenant.id.ToString() + "," + tenant.code.ToString());
						}
					}
					return uploadResultDTO;
				}
				uploadResultDTO.IsSuccess = false;
				uploadResultDTO.ErrCode = "5000";
				uploadResultDTO.ErrDesc = "调用接口出错";
				return uploadResultDTO;
			}
			catch (Exception ex)
			{
				LoggerAdapter.Error(ex.Message, ex);
				uploadResultDTO.IsSuccess = false;
				uploadResultDTO.ErrCode = "5000";
				uploadResultDTO.ErrDesc = ex.Message;
				return uploadResultDTO;
			}
		}

		public UploadResultDTO UpLoadTenant(string filePath, string filename, string orgAccount, string token, string bookId, string orgId, bool autoMatic = false)
		{
			CSPRequestContent cSPRequestContent = new CSPRequestContent("UpLoadTenant")
			{
				RequestType = HttpRequestTypeEnum.POST,
				RelativeUrl = "/datatransfer/uploadTenant"
			};
			byte[] array = new byte[1024];
			// The whole file is read into memory; the Int32 conversion throws for files of 2 GB or
			// more, before the try block, so that exception reaches the caller, and the file is
			// closed either way.
			using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				array = new byte[fileStream.Length];
				fileStream.Read(array, 0, Convert.ToInt32(fileStream.Length));
			}
			string str = "----WebKitFormBoundaryx6JVWzdLb3oquom0";
			string str2 = "\r\n";
			string value = "multipart/form-data; boundary=" + str + str2;
			string arg = "--" + str + str2 + "Content-Disposition: form-data; name=\"file\"; filename=\"" + filename + "\"" + str2 + "Content-Type: application/zip" + str2 + str2;
			string str3 = arg;
			// The closing delimiter needs its own leading CRLF so the file bytes end before
			// "--boundary--".
			string arg2 = str2 + "--" + str + "--" + str2;
			// The GB18030 string is used only to fill PostDataDic; SetSet below receives the raw
			// bytes with the same header and trailer, so the zip bytes have an unconverted path as
			// well.
			string value2 = str3 + Encoding.GetEncoding("GB18030").GetString(array) + arg2;
			cSPRequestContent.PostDataDic.Add("file", value2);
			cSPRequestContent.HeadDataDic.Add("Content-Type", value);
			cSPRequestContent.HeadDataDic.Add("app-code", "accounting");
			cSPRequestContent.HeadDataDic.Add("domain-name", orgAccount);
			cSPRequestContent.HeadDataDic.Add("token", token);
			cSPRequestContent.HeadDataDic.Add("Accept", "*/*");
			cSPRequestContent.HeadDataDic.Add("Accept-Encoding", "gzip, deflate");
			cSPRequestContent.HeadDataDic.Add("Accept-Language", "zh-CN,zh;q=0.9");
			cSPRequestContent.HeadDataDic.Add("book-id", bookId);
			cSPRequestContent.UrlDataDic.Add("orgId", orgId);
			if (autoMatic)
			{
				// The flag is sent only when true; false is left to the service's default.
				cSPRequestContent.UrlDataDic.Add("autoMatic", autoMatic.ToString().ToLower());
			}
			UploadResultDTO uploadResultDTO = new UploadResultDTO();
			CSPRequest cSPRequest = new CSPRequest(CSPConstant.HkjDomain, cSPRequestContent);
			LoggerAdapter.Info(CSPConstant.HkjDomain);
			cSPRequest.SetSet(str3, arg2, array);
			try
			{
				cSPRequest.tag = true;
				CSPResponseContent cSPResponseContent = cSPRequest.ExecuteAndGetResponse(true);
				// Any response without taskId is treated as a service error, and its code and msg
				// fields are expected to be present.
				if (cSPResponseContent.HbResult.Contains("taskId"))
				{
					uploadResultDTO.IsSuccess = true;
					uploadResultDTO.RetResult = cSPResponseContent.HbResult.ToString();
					uploadResultDTO.taskId = cSPResponseContent.HbResult["taskId"].ToString();
				}
				else
				{
					uploadResultDTO.IsSuccess = false;
					uploadResultDTO.ErrCode = cSPResponseContent.HbResult["code"].ToString();
					uploadResultDTO.ErrDesc = cSPResponseContent.HbResult["msg"].ToString();
					LoggerAdapter.Error(uploadResultDTO.ErrCode + "==>" + uploadResultDTO.ErrDesc);
				}
				return uploadResultDTO;
			}
			catch (Exception ex)
			{
				LoggerAdapter.Error(ex.Message, ex);
				uploadResultDTO.IsSuccess = false;
				uploadResultDTO.ErrCode = "5000";
				uploadResultDTO.ErrDesc = ex.Message;
				return uploadResultDTO;
			}
		}
	}
}
