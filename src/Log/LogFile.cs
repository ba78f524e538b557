/*
 * Holds one file-backed log's target path, its pending lines in a concurrent queue, and a write
 * flag that producers check and LogManager's background writer updates.
 */
using System.Collections.Concurrent;

namespace UpgradeAccout.Log
{
    public class LogFile
    {

        /// <summary>
        /// 文件名称
        /// </summary>
        public string filename;

        public volatile bool CanWriteLog;

        /// <summary>
        /// 日志队列
        /// </summary>
        public volatile ConcurrentQueue<string> safeQueue;

        public LogFile()
        {
            safeQueue = new ConcurrentQueue<string>();
            CanWriteLog = true;
        }
    }
}
