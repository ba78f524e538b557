/*
 * Static entry point that writes to UpgradeAccout.log in the assembly's Log folder through one
 * shared file logger, running a size-based backup before each write.
 */
using System;
using System.IO;
using UpgradeAccout.Log;

namespace UpgradeAccout
{
    public class LoggerAdapter
    {
        private static readonly ILog _log = LogManager.GetLogger("UpgradeAccout.log", "UpgradeAccout");

        /// <summary>
        /// Info writes at warning level, so its lines are tagged 警告.
        /// </summary>
        public static void Info(Object message)
        {
            logBack();
            _log.Warn(message);
        }

        public static void Info(Object message, Exception ex)
        {
            logBack();
            _log.Warn(message, ex);
        }

        public static void Error(Object message)
        {
            logBack();
            _log.Error(message);
        }

        public static void Error(Object message, Exception ex)
        {
            logBack();
            _log.Error(message, ex);
        }

        /// <summary>
        /// 备份
        /// </summary>
        private static void logBack()
        {
            try
            {
                //生成备份文件的名字
                string fileNameNow = DateTime.Now.ToString("yyyyMMdd");
                // Each call first deletes a backup dated exactly one month earlier. If the log is
                // over 10 MB, it is copied to <yyyyMMdd>UpgradeAccout.log and deleted;
                // LogManager's checkFile recreates it on the next write.
                DateTime dt = DateTime.Now;
                dt = dt.AddMonths(-1);
                string fileNameLastMonth = dt.ToString("yyyyMMdd");
                //查询是否存在备份文件
                if (System.IO.File.Exists(Constants.getAbsolutePath(fileNameLastMonth + "UpgradeAccout.log")))
                {
                    //删除前一个月的日志
                    File.Delete(Constants.getAbsolutePath(fileNameLastMonth + "UpgradeAccout.log"));
                }
                string filePath = Constants.getAbsolutePath("UpgradeAccout.log");
                FileInfo fi = new FileInfo(filePath);
                if (fi.Exists)
                {
                    // Integer division yields whole megabytes, so 10.9 MB counts as 10 and
                    // rotation starts at 11 MB; if today's backup already exists, CopyTo throws
                    // and no rotation happens.
                    long len = fi.Length / 1024 / 1024;
                    if (len > 10) //超过10M的话
                    {
                        fi.CopyTo(filePath.Replace("UpgradeAccout.log", fileNameNow + "UpgradeAccout.log"));
                        fi.Delete();
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
