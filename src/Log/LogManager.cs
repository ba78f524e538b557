/*
 * Buffers log lines from LogImp and writes them to disk from one background thread-pool loop.
 * Lines go to the shared main list, the shared stat list, or a concurrent queue per registered
 * file in HashcodeQueueDic, each capped at 50000 entries. The first use of LogManager builds its
 * private singleton, whose constructor starts maintainWriteLog; each cycle drains the per-file
 * queues, then the main list into logFileName and the stat list into statFileName, then sleeps
 * seven seconds. checkFile creates missing folders and files and renames oversize ones, and
 * maintainFiles backs up and prunes .log files at most once.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace UpgradeAccout.Log
{
    public sealed class LogManager
    {
        /// <summary>
        /// Relative default names resolve against the current directory when StreamWriter opens
        /// them; ConfigureLogFile and ConfigureStatFile replace them.
        /// </summary>
        private static string logFileName = "UpgradeAccout.log";
        private static string statFileName = "stat.log";

        /// <summary>
        /// Shared buffers guarded by their SyncRoot: producers append under that lock, and the
        /// writer copies and clears the contents under the same lock.
        /// </summary>
        private static ArrayList logList = new ArrayList(1000);
        private static ArrayList statList = new ArrayList(1000);

        private static object writeLock = new object();
        private static object addLogLock = new object();
        private static object addStatLock = new object();
        private static object queueLock = new object();

        /// <summary>
        /// Batch size for the writer: a drained list is written in chunks of this many lines, with
        /// a 500 ms pause after each full chunk.
        /// </summary>
        private static int flushNum = 1000;

        /// <summary>
        /// 限制日志文件大小,防止日志文件过大
        /// 512M
        /// </summary>
        private static int LIMITSIZE = 1024/*KB*/* 1024 /*MB*/ * 512;

        /// <summary>
        /// 保留天数，30天
        /// </summary>
        private static int RESERVEDAYS = 30;

        /// <summary>
        /// Upper bound of 65536 characters; a longer line is dropped whole, not truncated.
        /// </summary>
        private static int MaxLogSize = 1024 * 64;
        /// <summary>
        /// When true, LogImp prints each line except Stat and Trace lines to the console before
        /// caching it.
        /// </summary>
        public static bool useConsoleOut = true;
        public static bool LogInfo = false;
        /// <summary>
        /// Global switch for the shared lists: CreateFile sets it from whether file creation
        /// succeeded, a successful batch write sets it true, and while it is false addLogToCache
        /// and addStatToCache empty their list and drop the new line.
        /// </summary>
        public static bool CanWriteLog = true;

        /// <summary>
        /// 日志队列
        /// </summary>
        public static ConcurrentDictionary<Int32, LogFile> HashcodeQueueDic = new ConcurrentDictionary<Int32, LogFile>();

        /// <summary>
        /// Date suffix for files that checkFile renames once they exceed LIMITSIZE.
        /// </summary>
        public const string format = "yyyy-MM-dd";

        /// <summary>
        /// Creating this instance during type initialization starts the writer loop; the object
        /// also serves as the lock in GetLogger.
        /// </summary>
        private static LogManager CONSTANTS = new LogManager();
        /// <summary>
        /// 备份日志文件名称
        /// </summary>
        private static IList<string> logFileNameList = new List<string>();

        /// <summary>
        /// Once set, maintainFiles returns at once, so backup and pruning run at most once per
        /// AppDomain unless code resets this flag.
        /// </summary>
        public static bool isMaintained = false;

        private LogManager()
        {
            // The writer runs on a thread-pool thread, which is a background thread and so does
            // not keep the process alive.
            ThreadPool.QueueUserWorkItem(new WaitCallback(maintainWriteLog), null);
        }

        /// <summary>
        /// This loop never exits. A registered file that throws, for example when its folder
        /// cannot be created, is skipped for this cycle and the other files are still written.
        /// </summary>
        private void maintainWriteLog(object obj)
        {
            try
            {
                while (true)
                {
                    lock (writeLock)
                    {
                        // Keys returns a snapshot, so a file registered during this pass is first
                        // written in the next cycle.
                        foreach (int key in HashcodeQueueDic.Keys)
                        {
                            LogFile logFile;
                            bool b = HashcodeQueueDic.TryGetValue(key, out logFile);
                            if (b)
                            {
                                try
                                {
                                    writeToFile(logFile);
                                }
                                catch { }
                            }

                        }
                        writeLogs(logFileName);
                        writeStats(statFileName);
                        // A line cached just after a pass waits about seven seconds plus the write
                        // time before it reaches disk.
                        Thread.Sleep(new TimeSpan(7000 * TimeSpan.TicksPerMillisecond));
                    }
                }
            }
            catch { }

        }

        /// <summary>
        /// 修改写日志方式,防止同时拷贝LIST的时候,报错
        /// </summary>
        /// <param name="fileName"></param>
        private void writeLogs(string fileName)
        {
            try
            {
                if (logList.Count > 0)
                {
                    ArrayList logData = new ArrayList();
                    try
                    {
                        // The list is copied and cleared under its lock, so producers are blocked
                        // only for the copy and not for the disk writes that follow.
                        lock (logList.SyncRoot)
                        {
                            logData.AddRange(logList);
                            logList.Clear();
                        }

                        int logCount = logData.Count;
                        if (logCount > 0)
                        {
                            // Example: 2500 lines give n = 2 and l = 500, so two chunks of 1000
                            // are written with a pause after each, then the last 500 from index
                            // 2000; with fewer than 1000 lines, n = 0 and a single write covers
                            // them all.
                            int n = logCount / flushNum;
                            int l = logCount % flushNum;
                            if (n == 0)
                            {
                                writeToFile(logData, fileName);
                            }
                            else
                            {
                                int i;
                                for (i = 0; i < n; i++)
                                {
                                    writeToFile(new ArrayList(logData.GetRange(i * flushNum, flushNum)), fileName);
                                    Thread.Sleep(new TimeSpan(500 * TimeSpan.TicksPerMillisecond));
                                }
                                if (l > 0)
                                {
                                    writeToFile(new ArrayList(logData.GetRange((logCount - l), l)), fileName);
                                }

                            }
                        }
                    }
                    finally
                    {
                        // The copied lines are released even when a write throws, so lines from a
                        // failed chunk are discarded, not kept for the next cycle.
                        logData.Clear();
                    }

                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 修改写日志方式,防止同时拷贝LIST的时候,报错
        /// </summary>
        /// <param name="fileName"></param>
        private void writeStats(string fileName)
        {
            // Same copy-and-chunk scheme as writeLogs, applied to the stat list and statFileName.
            try
            {
                if (statList.Count > 0)
                {
                    ArrayList statData = new ArrayList();
                    try
                    {
                        lock (statList.SyncRoot)
                        {
                            statData.AddRange(statList);
                            statList.Clear();
                        }
                        int logCount = statData.Count;
                        if (logCount > 0)
                        {
                            int n = logCount / flushNum;
                            int l = logCount % flushNum;
                            if (n == 0)
                            {
                                writeToFile(statData, fileName);
                            }
                            else
                            {
                                int i;
                                for (i = 0; i < n; i++)
                                {
                                    writeToFile(new ArrayList(statData.GetRange(i * flushNum, flushNum)), fileName);
                                    Thread.Sleep(new TimeSpan(500 * TimeSpan.TicksPerMillisecond));
                                }
                                if (l > 0)
                                {
                                    writeToFile(new ArrayList(statData.GetRange((logCount - l), l)), fileName);
                                }
                            }
                        }
                    }
                    finally
                    {
                        statData.Clear();
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 修改写日志方式
        /// </summary>
        /// <param name="logFile"></param>
        private void writeToFile(LogFile logFile)
        {
            if (logFile == null || string.IsNullOrWhiteSpace(logFile.filename)) return;
            // Count is a snapshot: the loop below makes n + 1 passes, and each pass opens the file
            // once and dequeues until the queue is empty or it has taken flushNum + 1 items, so
            // lines added meanwhile can be written too. Example: 2500 queued lines give n = 2 and
            // three passes of at most 1001 lines, each followed by a 500 ms pause.
            int count = logFile.safeQueue.Count;
            if (count < 1)
            {
                return;
            }
            // checkFile runs outside the try below, so a failure there reaches the catch in
            // maintainWriteLog and leaves CanWriteLog unchanged.
            checkFile(logFile.filename);

            // A failed write is given up for this cycle, so one unwritable file does not stall the
            // writer loop; the lines left in the queue are tried again on the next cycle.
            try
            {
                int n = count / flushNum;
                int l = count % flushNum;
                int numCount = 0;
                while (n >= 0)
                {
                    using (StreamWriter writer = new StreamWriter(logFile.filename, true, Encoding.Default))
                    {
                        while (!logFile.safeQueue.IsEmpty &&
                            !(numCount > flushNum))
                        {
                            string log = null;
                            bool b = logFile.safeQueue.TryDequeue(out log);
                            if (b)
                            {
                                writer.WriteLine(log);
                            }
                            numCount++;
                        }

                        numCount = 0;
                    }
                    n--;
                    Thread.Sleep(new TimeSpan(500 * TimeSpan.TicksPerMillisecond));
                }
                // Success re-enables this file's queue. The catch disables it, and
                // addLogToCache(filename, ...) then drops new lines until a later CreateFile or a
                // successful write sets the flag true again.
                logFile.CanWriteLog = true;
            }
            catch (Exception)
            {
                logFile.CanWriteLog = false;
            }
        }

        /// <summary>
        /// 修改写日志方式
        /// </summary>
        /// <param name="fileName"></param>
        private void writeToFile(IList logs, string fileName)
        {
            // checkFile is outside this method's try, so its exceptions reach the try in writeLogs
            // or writeStats, which swallows them.
            checkFile(fileName);
            try
            {
                // Encoding.Default is the system ANSI code page on .NET Framework, so these files
                // are written in that code page rather than UTF-8.
                using (StreamWriter writer = new StreamWriter(fileName, true,
                    Encoding.Default))
                {
                    foreach (string log in logs)
                    {
                        writer.WriteLine(log);
                    }
                }
                CanWriteLog = true;
                // Runs only after every line was written; on failure the chunk is left as it is.
                logs.Clear();
            }
            catch (Exception)
            {
                // The batch is given up and the writer goes on; producers keep adding, and
                // their lines are tried again on the next cycle.
            }
        }

        private static void checkFile(string logFile)
        {
            // The folder is created first because FileStream and StreamWriter do not create
            // missing directories.
            string path = getPath(logFile);
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            if (!File.Exists(logFile))
            {
                CreateFile(logFile);
            }
            else
            {
                try
                {
                    FileInfo oldFile = new FileInfo(logFile);
                    if (oldFile.Length > LIMITSIZE)
                    {
                        DateTime dt = oldFile.LastAccessTime;
                        string fileNewName = logFile + "." + dt.ToString(format);
                        while (File.Exists(fileNewName))
                        {
                            // "0" is appended until the name is free, so a third rotation on the
                            // same day does not make MoveTo throw.
                            fileNewName = fileNewName + "0";
                        }
                        oldFile.MoveTo(fileNewName);
                        CreateFile(logFile);
                    }
                }
                catch (Exception)
                {
                    // Any failure in this block, even for a file under the limit, ends in
                    // CreateFile, whose FileMode.Create truncates the existing file to zero
                    // length.
                    CreateFile(logFile);
                }
            }
        }

        /// <summary>
        /// Returns the text before the last separator, e.g. "C:\app\Log\x.log" gives "C:\app\Log",
        /// or null when fileName is null or contains no separator; a forward slash is searched for
        /// before a backslash.
        /// </summary>
        private static string getPath(string fileName)
        {
            if (fileName == null)
            {
                return null;
            }
            int index = -1;
            if (index == -1)
            {
                index = fileName.LastIndexOf("/");
            }
            if (index == -1)
            {
                index = fileName.LastIndexOf("//");
            }
            if (index == -1)
            {
                index = fileName.LastIndexOf("\\\\");
            }
            if (index == -1)
            {
                index = fileName.LastIndexOf("\\");
            }
            string path = null;
            if (index != -1)
            {
                path = fileName.Substring(0, index);
            }
            return path;
        }

        /// <summary>
        /// Redirects the main log: later writer cycles append to fileName, and its folder and file
        /// are prepared now; a relative name resolves against the current directory.
        /// </summary>
        public static void ConfigureLogFile(string fileName, int flushNum, int flushTime)
        {
            logFileName = fileName;
            initFiles(logFileName);
        }

        public static void ConfigureStatFile(string fileName, int flushNum, int flushTime)
        {
            statFileName = fileName;
            initFiles(statFileName);
        }

        /// <summary>
        /// Prepares the logs folder under the assembly's Log folder; when that folder already
        /// exists, the one-time backup and pruning pass is started instead.
        /// </summary>
        public static void ConfigureDir()
        {
            initFiles();
        }

        /// <summary>
        /// FileMode.Create truncates an existing file to zero length. Success sets both the global
        /// and the per-file CanWriteLog to true; failure sets both to false, which stops caching
        /// for the shared lists and for that file.
        /// </summary>
        private static void CreateFile(string fileName)
        {
            try
            {
                FileStream fileStream = new FileStream(fileName, FileMode.Create);
                fileStream.Close();
                SetCanWriteLogValue(fileName, true);

                CanWriteLog = true;
            }
            catch
            {

                CanWriteLog = false;
                SetCanWriteLogValue(fileName, false);
            }

        }


        private static void SetCanWriteLogValue(string filename, bool b)
        {
            if (string.IsNullOrWhiteSpace(filename)) return;
            // The key is the hash of the exact string given, so only the absolute path that
            // GetLogger registered finds an entry; any other name changes nothing.
            int key = filename.GetHashCode();
            LogFile logFile;
            bool flag = LogManager.HashcodeQueueDic.TryGetValue(key, out logFile);
            if (flag)
            {
                logFile.CanWriteLog = b;
            }

        }

        private bool? GetCanWriteLogValue(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename)) return null;
            int key = filename.GetHashCode();
            LogFile logFile;
            bool flag = LogManager.HashcodeQueueDic.TryGetValue(key, out logFile);
            if (flag)
            {
                return logFile.CanWriteLog;
            }
            return null;
        }


        /// <summary>
        /// Unlike checkFile, this never renames or truncates an existing file.
        /// </summary>
        private static void initFiles(string fileName)
        {
            string path = getPath(fileName);
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            if (!File.Exists(fileName))
            {
                CreateFile(fileName);
            }
        }

        private static void initFiles()
        {
            string path = Constants.getAbsolutePath("logs");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            else
                maintainFiles(path);
        }

        private static string CopyAndRename(string fileName)
        {
            string fileNewName = string.Empty;
            try
            {
                FileInfo oldFile = new FileInfo(fileName);
                DateTime lastWriteDay = new DateTime(oldFile.LastWriteTime.Year, oldFile.LastWriteTime.Month, oldFile.LastWriteTime.Day);
                DateTime creationDay = new DateTime(oldFile.CreationTime.Year, oldFile.CreationTime.Month, oldFile.CreationTime.Day);
                DateTime dtnow = DateTime.Now;
                DateTime today = new DateTime(dtnow.Year, dtnow.Month, dtnow.Day);
                bool isWrittenAfterCreation = false;
                bool isNotWrittenToday = false;

                if (today.Year != lastWriteDay.Year || today.Month != lastWriteDay.Month || lastWriteDay.Day != today.Day)
                {
                    isNotWrittenToday = true;
                    fileNewName = fileName + "." + oldFile.LastWriteTime.ToString("yyyy-MM-dd_HH-mm-ss");
                }
                if (!isNotWrittenToday && lastWriteDay.Subtract(creationDay).Days > 0)
                {
                    isWrittenAfterCreation = true;
                    fileNewName = fileName + "." + oldFile.LastWriteTime.ToString("yyyy-MM-dd_HH-mm-ss");
                }

                if (!string.IsNullOrWhiteSpace(fileNewName) && (isNotWrittenToday || isWrittenAfterCreation))
                {
                    if (File.Exists(fileNewName))
                    {
                        // Only one "0" is appended, and CopyTo does not overwrite, so a second
                        // name clash throws and lands in the catch.
                        fileNewName = fileNewName + "0";
                    }

                    oldFile.CopyTo(fileNewName);

                    // The times are reset so that the emptied file counts as created and written
                    // today at the next check.
                    oldFile.CreationTime = DateTime.Now;
                    oldFile.LastWriteTime = DateTime.Now;

                    CreateFile(fileName);
                }
            }
            catch (Exception)
            {
                // The original is recreated empty only when a file with the copy's name exists, so
                // its content is not thrown away when no copy holds it.
                if (!string.IsNullOrWhiteSpace(fileNewName) && File.Exists(fileNewName))
                {
                    File.Create(fileName).Close();
                }
            }

            return fileNewName;
        }

        public static void maintainFiles(string dir)
        {
            // isMaintained is set before the work is queued, so later calls return at once even if
            // that work fails.
            if (isMaintained) return;
            isMaintained = true;
            ThreadPool.QueueUserWorkItem(new WaitCallback(maintainRun), dir);
        }

        private static void maintainRun(object state)
        {
            try
            {
                string dir = (string)state;
                // Waits one minute before touching files, then scans only the top level of dir for
                // names ending in ".log"; renamed copies end in a time stamp and are not picked up
                // again.
                Thread.Sleep(1000 * 60);
                List<string> files = new List<string>();
                string[] fileNames = Directory.GetFiles(dir);
                foreach (string fileName in fileNames)
                {
                    if (fileName.EndsWith(".log"))
                    {
                        string fileNewname = CopyAndRename(fileName);
                        if (!string.IsNullOrWhiteSpace(fileNewname))
                        {
                            files.Add(fileNewname);
                        }

                    }
                }

                foreach (string copyName in files)
                {
                    FileInfo fileinfo = new FileInfo(copyName);
                    DateTime lwt = fileinfo.LastWriteTime;
                    // Example: for a copy last written 31 days ago, lwt plus 30 days is earlier
                    // than now, so the copy is deleted; only copies made in this run are checked.
                    if (lwt.AddDays(RESERVEDAYS) < DateTime.Now)
                    {
                        fileinfo.Delete();
                    }
                    else
                    {
                        // A copy is named after its source plus a time stamp, for example
                        // "UpgradeAccout.log.2024-01-05_09-30-15", so the source's extension is
                        // checked and a fresh copy of a ".log" file is kept.
                        string extension = Path.GetExtension(Path.GetFileNameWithoutExtension(copyName));
                        if (extension != ".log" && extension != ".zip")
                        {
                            try
                            {
                                fileinfo.Delete();
                            }
                            catch
                            {

                            }
                        }
                    }
                }

            }
            catch
            {

            }
        }

        public static void ConfigureLogFile(string fileName)
        {
            ConfigureLogFile(fileName, 1000, 1000);
        }

        public static void ConfigureStatFile(string fileName)
        {
            ConfigureStatFile(fileName, 1000, 1000);
        }

        /// <summary>
        /// Drops null and oversize lines, and while CanWriteLog is false it also discards every
        /// pending line. The list holds at most 50000 entries; further lines are dropped until the
        /// writer drains it.
        /// </summary>
        public static void addLogToCache(string logString)
        {
            if (logString == null || logString.Length > MaxLogSize)
            {
                return;
            }
            if (!CanWriteLog)
            {
                lock (logList.SyncRoot)
                {
                    logList.Clear();
                }
                return;
            }

            lock (logList.SyncRoot)
            {
                if (logList.Count < 50000)
                {
                    logList.Add(logString);
                }
            }


        }

        /// <summary>
        /// The line goes to the queue registered under filename's hash; an unregistered name, or a
        /// file whose CanWriteLog is false, drops the line. filename must not be null, since
        /// GetHashCode is called on it.
        /// </summary>
        public static void addLogToCache(string filename, string logString)
        {
            if (logString == null || logString.Length > MaxLogSize)
            {
                return;
            }
            int key = filename.GetHashCode();
            LogFile logFile = null;
            bool flag = LogManager.HashcodeQueueDic.TryGetValue(key, out logFile);
            if (!flag || logFile == null || !logFile.CanWriteLog)
            {
                return;
            }

            if (logFile.safeQueue.Count < 50000)
            {
                logFile.safeQueue.Enqueue(logString);
            }


        }

        /// <summary>
        /// Same rules as addLogToCache, applied to the stat list that writeStats drains into
        /// statFileName.
        /// </summary>
        public static void addStatToCache(string logString)
        {
            if (logString == null || logString.Length > MaxLogSize)
            {
                return;
            }

            if (!CanWriteLog)
            {
                lock (statList.SyncRoot)
                {
                    statList.Clear();
                }
                return;
            }

            lock (statList.SyncRoot)
            {
                if (statList.Count < 50000)
                {
                    statList.Add(logString);
                }
            }
        }

        /// <summary>
        /// Each call returns a new LogImp with no file name, so it writes to the shared main log.
        /// </summary>
        public static ILog GetLogger(string name)
        {
            ILog log;
            lock (CONSTANTS)
            {
                log = new LogImp(name);
            }
            return log;
        }

        /// <summary>
        /// Uses the type's full name, e.g. UpgradeAccout.LoggerAdapter, as the logger name.
        /// </summary>
        public static ILog GetLogger(System.Type type)
        {
            string name = type.FullName;
            return LogManager.GetLogger(name);
        }

        /// <summary>
        /// Resolves fileName under the assembly's Log folder and registers a LogFile for it on
        /// first use; the lock makes the check and the add one step among GetLogger callers, so
        /// every logger for the same file shares one queue.
        /// </summary>
        public static ILog GetLogger(string fileName, string name)
        {
            ILog log;
            lock (CONSTANTS)
            {
                string absoluteFileName = Constants.getAbsolutePath(fileName);
                int key = absoluteFileName.GetHashCode();
                if (!HashcodeQueueDic.ContainsKey(key))
                {
                    LogFile logFile = new LogFile();
                    logFile.filename = absoluteFileName;

                    HashcodeQueueDic.TryAdd(key, logFile);
                }
                log = new LogImp(absoluteFileName, name);
            }
            return log;
        }
    }
}
