/*
 * Holds process-wide settings for a networked service host: byte codes for message kinds, packet
 * flags and serialized value types, plus mutable static paths, web-hosting flags and network
 * lookups. The single instance is built during type initialization, and its constructor only tries
 * to create the folder in baseFilePath if one is set. Web details come from
 * System.Web.HttpContext, taken from HttpContext.Current or from the call context slot "Current".
 * VirtualPath and WebPort take their values once, when the static fields initialize, so they
 * reflect whatever context exists at that moment. getAbsolutePath builds paths under a Log folder
 * beside the assembly, while Configuate and BaseFilePath set the base folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UpgradeAccout.Base;

namespace UpgradeAccout.Base
{
    /// <summary>
    /// 通用常量集，底层Sliver常量以大写和下划线定义，通用开发框架扩充的常量以PaSCal记法定义
    /// </summary>
    public sealed class Constants
    {
        /// <summary>
        /// 常量的单实例
        /// </summary>
        private static readonly Constants instance = new Constants();

        /// <summary>
        /// 接收缓冲区大小
        /// </summary>
        public static int receiveBufferSize = 2048;
        /// <summary>
        /// Values repeat across the groups below, e.g. 0x01 is also SYNC_YES, MCAST_YES and
        /// SUCCESS_YES, so a byte has meaning only together with the field it is read from.
        /// </summary>
        public const byte TCP = 0x01;// 1
        public const byte PING = 0x03;// 3
        public const byte MUTICAST = 0x37;// 55
        public const byte UDP = 0x42;// 66
        public const byte REGISTER = 0x63;// 99
        public const byte REGISTER_IN = 0x64;// 100
        public const byte REGISTER_OUT = 0x65;// 101
        public const byte TEST = 0x4d;// 77
        public const byte TEST_OK = 0x4f;// 79

        public const byte NO_USE = 0x00;// 0
        public const byte LONG_CONN = 0x66;// 102
        public const byte SHORT_CONN = 0x67;// 103
        public const byte WEBCALL = 0x68;// 104
        public const byte NOT_WEBCALL = 0x69;// 105
        /// <summary>
        /// These two continue the sequence after NOT_WEBCALL, as 106 and 107.
        /// </summary>
        public const byte NEWCONN = 0x6a;
        public const byte NOT_NEWCONN = 0x6b;
        #region 1 压缩下的包定义
        /// <summary>
        /// 编码标识：不编码，明文
        /// </summary>
        public const byte ENCRYPT_FLAG_NO = 0x02;
        /// <summary>
        /// 编码标识：编码
        /// </summary>
        public const byte ENCRYPT_FLAG_YES = 0x01;
        /// <summary>
        /// 压缩标识：不压缩
        /// </summary>
        public const byte COMPRESS_FLAG_NO = 0x00;
        /// <summary>
        /// 压缩标识：压缩-默认压缩
        /// </summary>
        public const byte COMPRESS_FLAG_DefaultCompress = 0x01;
        /// <summary>
        /// 压缩标识：压缩-最大压缩
        /// </summary>
        public const byte COMPRESS_FLAG_BestCompress = 0x02;
        /// <summary>
        /// 压缩标识：压缩-最快压缩
        /// </summary>
        public const byte COMPRESS_FLAG_BestSpeed = 0x03;

        #endregion
        #region 同步/异步/组播
        /// <summary>
        /// 可以同步调用
        /// </summary>
        public const byte SYNC_YES = 0x01;
        /// <summary>
        /// 不能同步调用
        /// </summary>
        public const byte SYNC_NO = 0x00;
        /// <summary>
        /// 可以异步调用/接收回调消息
        /// </summary>
        public const byte BROADCAST_YES = 0x01;
        /// <summary>
        /// 不能异步调用/接收回调消息
        /// </summary>
        public const byte BROADCAST_NO = 0x00;
        #endregion
        /// <summary>
        /// 处理时，遇到错误，抛出异常
        /// </summary>
        public const byte THROWEXCEPTION_YES = 0x01;
        /// <summary>
        /// 处理时，遇到错误，不抛出异常，直接返回
        /// </summary>
        public const byte THROWEXCEPTION_NO = 0x00;
        /// <summary>
        /// 可以组播调用
        /// </summary>
        public const byte MCAST_YES = 0x01;
        /// <summary>
        /// 不能组播调用
        /// </summary>
        public const byte MCAST_NO = 0x00;
        /// <summary>
        /// 操作是否成功
        /// </summary>
        public const byte SUCCESS_YES = 0x01;
        /// <summary>
        /// REQUEST_YES and REQUEST_NO use the same 0x01/0x00 convention as the other flag pairs.
        /// </summary>
        public const byte SUCCESS_NO = 0x00;
        public const byte REQUEST_YES = 0x01;
        public const byte REQUEST_NO = 0x00;
        /// <summary>
        /// 当前链路上次活跃值
        /// </summary>
        public const byte VALIDLE_SECOND = 0x67;// 103
        /// <summary>
        /// 补偿时间值
        /// </summary>
        public const byte VALIDLE_THIRD = 0x4e;// 78
        #region 不压缩下的类型定义
        /// <summary>
        /// Type tags for uncompressed values run without gaps from 0 (TYPE_OBJECT, byte.MinValue)
        /// to 19 (TYPE_Bool), each distinct.
        /// </summary>
        public const byte TYPE_OBJECT = byte.MinValue;
        public const byte TYPE_EVENT = 0x01;
        public const byte TYPE_BYTES = 0x02;
        public const byte TYPE_BYTE = 0x03;
        public const byte TYPE_CHAR = 0x04;
        public const byte TYPE_DATETIME = 0x05;
        public const byte TYPE_DBNull = 0x06;
        public const byte TYPE_Decimal = 0x07;
        public const byte TYPE_DOUBLE = 0x08;
        public const byte TYPE_Empty = 0x09;
        public const byte TYPE_Int16 = 10;
        public const byte TYPE_Int32 = 11;
        public const byte TYPE_Int64 = 12;
        public const byte TYPE_SByte = 13;
        public const byte TYPE_Single = 14;
        public const byte TYPE_String = 15;
        public const byte TYPE_UInt16 = 16;
        public const byte TYPE_UInt32 = 17;
        public const byte TYPE_UInt64 = 18;
        public const byte TYPE_Bool = 19;
        #endregion
        /// <summary>
        /// A public const is copied into every assembly compiled against it, so changing it needs
        /// those assemblies rebuilt.
        /// </summary>
        public const int MTU = 1492;//MTU-1492字节，MRU-1500字节
        public const int Peedtime = 30;
        //默认的基础文件路径
        private static string baseFilePath = null;
        /// <summary>
        /// 通用常量单实例
        /// </summary>
        public static Constants Instance
        {
            get { return Constants.instance; }
        }
        /// <summary>
        /// 应用程序根目录
        /// </summary>
        public static string BaseFilePath
        {
            get { return baseFilePath; }
            // Unlike Configuate, this setter accepts any value, including null or a folder that
            // does not exist.
            set { baseFilePath = value; }
        }
        /// <summary>
        /// 服务器是否运行于WEB中
        /// </summary>
        public static bool CallInWebServer = false;
        /// <summary>
        /// 应用程序的根路径
        /// </summary>
        public static string WebRootPath = "";
        /// <summary>
        /// 服务容器是否寄宿在本进程内
        /// </summary>
        public static bool ServiceContainerInCurProcess = false;       
        /// <summary>
        /// 设计时是否运行于设计环境
        /// </summary>
        public static bool designTime = false;
        /// <summary>
        /// 服务配置文件
        /// </summary>
        public static string ServiceConfigFile = "/config/services.xml";
        /// <summary>
        /// 是否加载定制的服务类
        /// </summary>
        public static bool LoadScheduleService = true;
        /// <summary>
        /// WEB应用程序的地址
        /// </summary>
        public static Uri WebUri = null;

        /// <summary>
        /// 虚拟目录
        /// </summary>
        public static string VirtualPath = GetVirtualPath();
        /// <summary>
        /// WEb端口
        /// </summary>
        public static int WebPort = GetWebPort();

        public static List<string> WebAppUriList = new List<string>();
        /// <summary>
        /// 常量的私有构造器
        /// 确保基本配置的路径存在
        /// </summary>
        private Constants()
        {
            // Only creates the directory; it does not look up or change baseFilePath.
            this.EnsureBaseFileName();
            
        }

        /// <summary>
        /// 查找并设置WebApplication的配置
        /// </summary>
        private void LookUpWebApplicationConfig()
        {
            // Any failure is written to the console and leaves the web flags at their defaults.
            try
            {
                //1，判断是否运行于Web中
                //1) 检查当前上下文
                System.Web.HttpContext Context = System.Web.HttpContext.Current;
                // Outside a web request Current is null, and CallInWebServer, WebRootPath and
                // WebUri keep their defaults.
                if (Context != null)
                {
                    CallInWebServer = true;
                    WebRootPath = Context.Request.PhysicalApplicationPath;
                    WebUri = Context.Request.Url;
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);

            }
        }

        /// <summary>
        /// 查找基础文件路径
        /// </summary>
        private void lookUpBaseFileName()
        {
            try
            {
                if (CallInWebServer)
                {
                    // Takes the parent of the web application folder and appends appServer:
                    // "C:\sites\app\" loses its last two characters to give "C:\sites\ap",
                    // splitting on '\' gives C:, sites and ap, and joining all but the last gives
                    // "C:\sites", so the result is "C:\sites\appServer\".
                    baseFilePath = System.Web.HttpContext.Current.Server.MapPath("~/");
                    baseFilePath = baseFilePath.Remove(baseFilePath.Length - 2);

                    string[] segments = baseFilePath.Split('\\');
                    string parentPath = "";
                    for (int j = 0; j < segments.Length - 1; j++)
                    {
                        if (j != 0)
                        {
                            parentPath += "\\";
                        }
                        parentPath += segments[j];
                    }
                    baseFilePath = parentPath + @"\appServer\";
                }

                // If the web-derived folder is missing or this is not a web host, it falls back to
                // the folder above the application base, e.g. "C:\svc\bin\" plus "..\" gives
                // "C:\svc\bin\..\", which Path.Combine does not normalize.
                if (baseFilePath == null || !Directory.Exists(baseFilePath))
                {
                    baseFilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\");
                }
            }
            catch (Exception e)
            {
                // Errors are only written to the console, so baseFilePath keeps whatever value it
                // held when the exception occurred.
                System.Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// 确保基本的路径存在
        /// </summary>
        private void EnsureBaseFileName()
        {
            // Null, empty or whitespace-only paths are skipped.
            if (baseFilePath != null && baseFilePath.Trim().Length > 0)
            {
                if (!Directory.Exists(baseFilePath))
                {//如果目录不存在，则【尝试】进行创建
                    // Creation failures such as missing permissions or an invalid path are
                    // swallowed, so callers must not assume the folder exists afterwards.
                    try
                    {
                        Directory.CreateDirectory(baseFilePath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public static string getAbsolutePath(string path)
        {
            // The log folder is the assembly's folder plus "Log"; the shared baseFilePath is left
            // as it is. For example, "D:\tool\bin\UpgradeAccout.dll" becomes "D:\tool\bin\Log".
            // The replacement is case-sensitive, so the file name must match exactly.
            string logFilePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            logFilePath = logFilePath.Replace("UpgradeAccout.dll", "Log");
            // An empty Location, as for an assembly loaded from bytes, makes path come back
            // unchanged.
            if (logFilePath == null || logFilePath.Length < 1)
            {
                return path;
            }

            // Path.Combine returns path alone if it is rooted, e.g. "C:\x.log" ignores the Log
            // folder, while "app.log" becomes "D:\tool\bin\Log\app.log".
            string fullPath = System.IO.Path.Combine(logFilePath, path);
            return fullPath;
        }

        /// <summary>
        /// 目录存在时，设置基础文件路径
        /// </summary>
        /// <param name="path"></param>
        public static void Configuate(string path)
        {
            // A null or nonexistent folder is ignored and the previous value kept.
            if (path != null && Directory.Exists(path))
            {
                baseFilePath = path;
            }
        }
        /// <summary>
        /// 返回web服务器的ip，如果没有则返回""
        /// </summary>
        /// <returns></returns>
        public static string GetWebIP()
        {
            string result = String.Empty;
            // Host lookup errors from Dns are not caught here and reach the caller.
            string HostName = Dns.GetHostName();
            IPHostEntry ipEntries = Dns.GetHostEntry(HostName);

            if (ipEntries.AddressList.Length != 0)
            {
                foreach (IPAddress iip in ipEntries.AddressList)
                {
                    if (iip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        result = iip.ToString();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 获取端口
        /// </summary>
        /// <returns></returns>
        public static int GetWebPort()
        {
            // Returns 0 when neither source yields an HttpContext.
            int port = 0;
            if (System.Web.HttpContext.Current != null)
            {
                port = System.Web.HttpContext.Current.Request.Url.Port;
            }
            else
            {
                // Fallback for threads without HttpContext.Current: it reads the call context slot
                // named "Current", and any non-HttpContext value there becomes null through the as
                // cast.
                System.Web.HttpContext context = System.Runtime.Remoting.Messaging.CallContext.GetData("Current") as System.Web.HttpContext;
                if (context != null)
                {
                    port = context.Request.Url.Port;
                }
            }
            return port;
        }

        /// <summary>
        /// 获取虚拟目录
        /// </summary>
        /// <returns></returns>
        public static string GetVirtualPath()
        {
            // Returns the empty string when no context is found, otherwise the application path
            // such as "/" for a root application.
            string virtualPath = "";
            if (System.Web.HttpContext.Current != null)
            {
                virtualPath = System.Web.HttpContext.Current.Request.ApplicationPath;
            }
            else
            {
                System.Web.HttpContext context = System.Runtime.Remoting.Messaging.CallContext.GetData("Current") as System.Web.HttpContext;
                if (context != null)
                {
                    virtualPath = context.Request.ApplicationPath;
                }
            }
            return virtualPath;
        }

    }
}
