/*
 * Defines the logging calls. Debug, Error, Fatal, Info and Warn take any object with an optional
 * exception, while Success, Stat, Trace and Out take text only.
 */
using System;

namespace UpgradeAccout.Log
{
    /// <summary>
    /// 日志接口，由LogImp实现，LogManager创建
    /// </summary>
    public interface ILog
    {
        void Success(string message);
        void Stat(string message);
        void Trace(string message);
        void Debug(object message);
        void Debug(object message, Exception exception);
        void Error(object message);
        void Error(object message, Exception exception);
        void Fatal(object message);
        void Fatal(object message, Exception exception);
        void Info(object message);
        void Info(object message, Exception exception);
        void Out(string message);
        void Warn(object message);
        void Warn(object message, Exception exception);
    }
}
