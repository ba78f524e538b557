/*
 * Result of an upload call: it inherits the success flag and error fields from ResultDTO and adds
 * public fields for the task, progress, account, server and book state.
 */
namespace UpgradeAccout.DTO
{
    public class UploadResultDTO:ResultDTO
    {

        public string taskId = string.Empty;
        public string progress = string.Empty;
        public string accId = string.Empty;
        public bool isAllowUpload = false;
        public bool isExistSameAcc = false;
        public string svrName = string.Empty;
        public string svrCode = string.Empty;
        public string accCode = string.Empty;

        /// <summary>
        /// 账套状态
        /// </summary>
        public string bookState = string.Empty;
    }
}
