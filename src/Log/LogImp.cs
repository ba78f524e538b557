/*
 * Formats each log message into one line and hands it to LogManager's caches, echoing it to the
 * console first when LogManager.useConsoleOut is set. A logger built with a file name sends lines
 * to that file's queue, while one built with only a name sends them to the shared main log; Stat
 * and Trace always go to the shared stat list. Each line starts with a millisecond timestamp and
 * fields separated by backticks, and every method drops a null message without output.
 */
using System;
using System.Threading;

namespace UpgradeAccout.Log
{
    public class LogImp : ILog
    {
        /// <summary>
        /// Millisecond-precision timestamp that starts every line this class builds.
        /// </summary>
        public const string format = "yyyy-MM-dd HH:mm:ss.fff";

        private string name = "";

        private string filename = "";

        /// <summary>
        /// filename must be the same absolute string that LogManager.GetLogger registered, because
        /// the per-file queue is looked up by that string's hash; with an unregistered name, every
        /// line is dropped.
        /// </summary>
        public LogImp(string filename, string name)
        {
            this.name = name;
            this.filename = filename;
        }

        /// <summary>
        /// No file name is set, so addLogToCache falls back to the shared main log list.
        /// </summary>
        public LogImp(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Builds a line such as "&lt;time&gt;`[错误]`[name]`PID:1`PName:app.exe`TID:7`text". The PID
        /// field is the AppDomain id, not the OS process id, and PName is the AppDomain's friendly
        /// name.
        /// </summary>
        private string getLogString(string style, object message)
        {
            if (message == null)
            {
                return null;
            }
            string timeString = DateTime.Now.ToString(format);
            int tid = Thread.CurrentThread.ManagedThreadId;
            int pid = AppDomain.CurrentDomain.Id;
            string aName = AppDomain.CurrentDomain.FriendlyName;
            return timeString + "`[" + style + "]`[" + name +
            "]`PID:" + pid + "`PName:" + aName + "`TID:" + tid + "`" + message;
        }

        /// <summary>
        /// Same layout as getLogString but without the logger name; only Out uses it.
        /// </summary>
        private string getOutString(string style, string message)
        {
            if (message == null)
            {
                return null;
            }
            string timeString = DateTime.Now.ToString(format);
            int tid = Thread.CurrentThread.ManagedThreadId;
            int pid = AppDomain.CurrentDomain.Id;
            string aName = AppDomain.CurrentDomain.FriendlyName;
            return timeString + "`[" + style + "]`PID:" + pid +
                "`PName:" + aName + "`TID:" + tid + "`" + message;
        }

        /// <summary>
        /// The console echo is green, through Printf.SuccessLine, and the cached line is tagged 成功.
        /// </summary>
        public void Success(string message)
        {
            if (message != null)
            {
                string logString = getLogString("成功", message);
                if (LogManager.useConsoleOut)
                {
                    Printf.SuccessLine(logString);
                }
                addLogToCache(logString);
            }
        }

        /// <summary>
        /// A blank filename selects the shared list. Otherwise the line goes to that file's queue,
        /// where it is dropped if the file is not registered or its CanWriteLog flag is false.
        /// </summary>
        private void addLogToCache(string str)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                LogManager.addLogToCache(str);
            }
            else
                LogManager.addLogToCache(filename, str);
        }

        /// <summary>
        /// Stat lines carry only the time and the logger name, without thread or AppDomain fields.
        /// </summary>
        private string getStatString(string message)
        {
            if (message == null)
            {
                return null;
            }
            string timeString = DateTime.Now.ToString(format);
            return timeString + "`[" + name + "]`" + message;
        }

        private string getTraceString(string message)
        {
            if (message == null)
            {
                return null;
            }
            string timeString = DateTime.Now.ToString(format);
            return timeString + "`[Trace]`" + message;
        }

        /// <summary>
        /// Stat lines are never echoed to the console and ignore this logger's file name, so they
        /// always land in the shared stat file.
        /// </summary>
        public void Stat(string message)
        {
            if (message != null)
            {
                string statString = getStatString(message);
                LogManager.addStatToCache(statString);
            }
        }

        /// <summary>
        /// Trace shares the stat list with Stat, tagged [Trace] in place of the logger name.
        /// </summary>
        public void Trace(string message)
        {
            if (message != null)
            {
                string traceString = getTraceString(message);
                LogManager.addStatToCache(traceString);
            }
        }

        public void Debug(object message)
        {
            if (message != null)
            {
                string logString = getLogString("调试", message);
                if (LogManager.useConsoleOut)
                {
                    Console.WriteLine(logString);
                }
                addLogToCache(logString);
            }
        }

        /// <summary>
        /// Only the exception's StackTrace is appended, not its message or type; a null exception,
        /// or one never thrown (null StackTrace), leaves just a trailing space after the message.
        /// </summary>
        public void Debug(object message, Exception exception)
        {
            if (message != null)
            {
                string logString = getLogString("调试", message +
                " " + (exception != null ? exception.StackTrace : string.Empty));
                if (LogManager.useConsoleOut)
                {
                    Console.WriteLine(logString);
                }
                addLogToCache(logString);
            }
        }

        /// <summary>
        /// Error and Fatal echo in red through Printf.ErrorLine; Success uses green, and the other
        /// levels use plain Console.WriteLine.
        /// </summary>
        public void Error(object message)
        {
            if (message != null)
            {
                string logString = getLogString("错误", message);
                if (LogManager.useConsoleOut)
                {
                    Printf.ErrorLine(logString);
                }
                addLogToCache(logString);
            }
        }

        public void Error(object message, Exception exception)
        {
            if (message != null)
            {
                string logString = getLogString("错误", message +
                " " + (exception != null ? exception.StackTrace : string.Empty));
                if (LogManager.useConsoleOut)
                {
                    Printf.ErrorLine(logString);
                }
                addLogToCache(logString);
            }
        }

        public void Fatal(object message)
        {
            if (message != null)
            {
                string logString = getLogString("灾难", message);
                if (LogManager.useConsoleOut)
                {
                    Printf.ErrorLine(logString);
                }
                addLogToCache(logString);
            }
        }

        public void Fatal(object message, Exception exception)
        {
            if (message != null)
            {
                string logString = getLogString("灾难", message +
                " " + (exception != null ? exception.StackTrace : string.Empty));
                if (LogManager.useConsoleOut)
                {
                    Printf.ErrorLine(logString);
                }
                addLogToCache(logString);
            }
        }

        public void Info(object message)
        {
            if (message != null)
            {
                string logString = getLogString("信息", message);
                if (LogManager.useConsoleOut)
                {
                    Console.WriteLine(logString);
                }
                addLogToCache(logString);
            }
        }

        /// <summary>
        /// A message containing any of these four markers, matched case-insensitively anywhere in
        /// the text, is dropped before formatting, so it reaches neither the console nor the file.
        /// </summary>
        public void Out(string message)
        {
            if (message != null)
            {
                    if ((message.IndexOf("EAP_UseFunctionLog", StringComparison.CurrentCultureIgnoreCase) != -1
                    || message.IndexOf("eap_history", StringComparison.CurrentCultureIgnoreCase) != -1
                    || message.IndexOf("Eap_OperationLog", StringComparison.CurrentCultureIgnoreCase) != -1) ||
                    message.IndexOf("EAP_User", StringComparison.CurrentCultureIgnoreCase) != -1)
                    {
                        return;
                    }
                // Tagged 记载 and formatted without the logger name.
                string logString = getOutString("记载", message);
                if (LogManager.useConsoleOut)
                {
                    Console.WriteLine(logString);
                }
                addLogToCache(logString);
            }
        }

        public void Info(object message, Exception exception)
        {
            if (message != null)
            {
                string logString = getLogString("信息", message +
                " " + (exception != null ? exception.StackTrace : string.Empty));
                if (LogManager.useConsoleOut)
                {
                    Console.WriteLine(logString);
                }
                addLogToCache(logString);
            }
        }

        public void Warn(object message)
        {
            if (message != null)
            {
                string logString = getLogString("警告", message);
                if (LogManager.useConsoleOut)
                {
                    Console.WriteLine(logString);
                }
                addLogToCache(logString);
            }
        }

        public void Warn(object message, Exception exception)
        {
            if (message != null)
            {

                string logString = getLogString("警告", message +
                " " + (exception != null ? exception.StackTrace : string.Empty));
                if (LogManager.useConsoleOut)
                {
                    Console.WriteLine(logString);
                }
                addLogToCache(logString);
            }
        }

    }

}
