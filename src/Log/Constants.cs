/*
 * Collects process-wide constants and static settings: byte codes for connection, flag and
 * value-type markers, buffer sizes, and web-host details read from the current HttpContext. Static
 * fields initialize in textual order the first time the type is touched, so VirtualPath and
 * WebPort are computed once, from whatever request context exists at that moment. getAbsolutePath
 * maps a relative name into the Log folder beside the assembly, and LogManager uses it to place
 * its files. Configuate and the BaseFilePath property both write the shared baseFilePath.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace UpgradeAccout.Log
{
    /// <summary>
	/// 系统常量类
	/// </summary>
	public sealed class Constants
    {
        /// <summary>
        /// TCP socket
        /// </summary>
        public const byte TCP = 0x01;

        /// <summary>
        /// UDP socket
        /// </summary>
        public const byte UDP = 0x42;

        /// <summary>
        /// 心跳包
        /// </summary>
        public const byte PING = 0x03;

        /// <summary>
        /// 组播
        /// </summary>
        public const byte MUTICAST = 55;

        /// <summary>
        /// 注册
        /// </summary>
        public const byte REGISTER = 0x63;

        /// <summary>
        /// 客户端
        /// </summary>
        public const byte REGISTER_IN = 0x64;

        /// <summary>
        /// 服务端注册
        /// </summary>
        public const byte REGISTER_OUT = 0x65;

        /// <summary>
        /// 测试
        /// </summary>
        public const byte TEST = 77;

        /// <summary>
        /// 回应测试
        /// </summary>
        public const byte TEST_OK = 79;

        /// <summary>
        /// 空字节
        /// </summary>
        public const byte NO_USE = 0x00;

        /// <summary>
        /// 长连接模式
        /// </summary>
        public const byte LONG_CONN = 0x66;

        /// <summary>
        /// 短连接模式
        /// </summary>
        public const byte SHORT_CONN = 0x67;

        /// <summary>
        /// 长连接模式(网站专用)
        /// </summary>
        public const byte WEBCALL = 0x68;

        /// <summary>
        /// 普通连接
        /// </summary>
        public const byte NOT_WEBCALL = 0x69;

        /// <summary>
        /// 新请求
        /// </summary>
        public const byte NEWCONN = 0x6a;

        /// <summary>
        /// 非新请求
        /// </summary>
        public const byte NOT_NEWCONN = 0x6b;

        /// <summary>
        /// 加密标识 不加密
        /// </summary>
        public const byte ENCRYPT_FLAG_NO = 0x02;

        /// <summary>
        /// 加密标识 加密
        /// </summary>
        public const byte ENCRYPT_FLAG_YES = 0x01;

        /// <summary>
        /// 压缩标识 没压缩
        /// </summary>
        public const byte COMPRESS_FLAG_NO = 0x00;

        /// <summary>
        /// 标准压缩
        /// </summary>
        public const byte COMPRESS_FLAG_DefaultCompress = 0x01;

        /// <summary>
        /// 最好压缩
        /// </summary>
        public const byte COMPRESS_FLAG_BestCompress = 0x02;

        /// <summary>
        /// 最快压缩
        /// </summary>
        public const byte COMPRESS_FLAG_BestSpeed = 0x03;

        /// <summary>
        /// 同步
        /// </summary>
        public const byte SYNC_YES = 0x01;

        /// <summary>
        /// 异步
        /// </summary>
        public const byte SYNC_NO = 0x00;

        /// <summary>
        /// 广播
        /// </summary>
        public const byte BROADCAST_YES = 0x01;

        /// <summary>
        /// 广播
        /// </summary>
        public const byte BROADCAST_NO = 0x00;

        /// <summary>
        /// 抛异常
        /// </summary>
        public const byte THROWEXCEPTION_YES = 0x01;

        /// <summary>
        /// 抛异常
        /// </summary>
        public const byte THROWEXCEPTION_NO = 0x00;

        /// <summary>
        /// 组播
        /// </summary>
        public const byte MCAST_YES = 0x01;

        /// <summary>
        /// 组播
        /// </summary>
        public const byte MCAST_NO = 0x00;

        /// <summary>
        /// 请求成功
        /// </summary>
        public const byte SUCCESS_YES = 0x01;

        /// <summary>
        /// 请求失败
        /// </summary>
        public const byte SUCCESS_NO = 0x00;

        /// <summary>
        /// 请求成功
        /// </summary>
        public const byte REQUEST_YES = 0x01;

        /// <summary>
        /// 请求失败
        /// </summary>
        public const byte REQUEST_NO = 0x00;

        /// <summary>
        /// 秒
        /// </summary>
        public const byte VALIDLE_SECOND = 0x67;

        /// <summary>
        /// 秒
        /// </summary>
        public const byte VALIDLE_THIRD = 0x4e;

        /// <summary>
        /// 对象
        /// </summary>
        public const byte TYPE_OBJECT = 0x00;

        /// <summary>
        /// With TYPE_OBJECT, these tags take consecutive byte values from 0x00 to 0x13, so every
        /// tag in the run is distinct; a new tag keeps that only if it takes an unused value such
        /// as 0x14.
        /// </summary>
        public const byte TYPE_EVENT = 0x01;

        public const byte TYPE_BYTES = 0x02;

        public const byte TYPE_BYTE = 0x03;

        public const byte TYPE_CHAR = 0x04;

        public const byte TYPE_DATETIME = 0x05;

        public const byte TYPE_DBNull = 0x06;

        public const byte TYPE_Decimal = 0x07;

        public const byte TYPE_DOUBLE = 0x08;

        public const byte TYPE_Empty = 0x09;

        public const byte TYPE_Int16 = 0x0a;

        public const byte TYPE_Int32 = 0x0b;

        public const byte TYPE_Int64 = 0x0c;

        public const byte TYPE_SByte = 0x0d;

        public const byte TYPE_Single = 0x0e;

        public const byte TYPE_String = 0x0f;

        public const byte TYPE_UInt16 = 0x10;

        public const byte TYPE_UInt32 = 0x11;

        public const byte TYPE_UInt64 = 0x12;

        public const byte TYPE_Bool = 0x13;

        /// <summary>
        ///最大传输单元
        /// </summary>
        public const int MTU = 1492;

        /// <summary>
        /// Unlike the const fields, this is a mutable static, so it can be changed at run time and
        /// every reader in the AppDomain sees the new value.
        /// </summary>
        public static int receiveBufferSize = 2048;

        /// <summary>
        /// Created during type initialization through the private constructor, so it is the only
        /// instance and its EnsureBaseFileName call runs once per AppDomain.
        /// </summary>
        private static readonly Constants instance = new Constants();

        public static bool CallInWebServer = false;
        public static string WebRootPath = "";
        public static bool ServiceContainerInCurProcess = false;
        public static bool designTime = false;

        /// <summary>
        /// 服务配置文件的路径,如果文件未反射加载该文件需要指定路径
        /// </summary>
        public static string ServiceConfigFile = "/config/services.xml";

        /// <summary>
        /// 是否加载定时服务
        /// </summary>
        public static bool LoadScheduleService = true;

        public const int Peedtime = 30;

        /// <summary>
        /// Stays null unless code assigns it, so readers outside a web request must check for null.
        /// </summary>
        public static Uri WebUri = null;
        /// <summary>
        /// Evaluated once, when the Constants type is first initialized: it captures the
        /// application path of the request current at that moment, or stays empty if there is none,
        /// and later requests do not refresh it.
        /// </summary>
        public static string VirtualPath = GetVirtualPath();
        /// <summary>
        /// Captured once at type initialization, like VirtualPath; 0 means no HttpContext was found
        /// at that moment.
        /// </summary>
        public static int WebPort = GetWebPort();
        /// <summary>
        /// Shared list that starts empty; List&lt;T&gt; is not synchronized, so code that writes to
        /// it from several threads needs its own locking.
        /// </summary>
        public static List<string> WebAppUriList = new List<string>();

        /// <summary>
        /// Backing store for BaseFilePath, null until assigned because it has no initializer; the
        /// BaseFilePath setter takes any value, while Configuate accepts only an existing
        /// directory.
        /// </summary>
        private static string baseFilePath;

        /// <summary>
        /// Returns the single object built during type initialization.
        /// </summary>
        public static Constants Instance
        {
            get
            {
                return instance;
            }
        }

        public static string BaseFilePath
        {
            get
            {
                return baseFilePath;
            }
            set
            {
                baseFilePath = value;
            }
        }

        /// <summary>
        /// Private, so the static instance is the only object; building it makes sure the base
        /// directory exists when a base path is already set.
        /// </summary>
        private Constants()
        {
            EnsureBaseFileName();
        }

        private void LookUpWebApplicationConfig()
        {
            try
            {
                HttpContext curContext = HttpContext.Current;
                if (curContext != null)
                {
                    CallInWebServer = true;
                    WebRootPath = curContext.Request.PhysicalApplicationPath;
                    WebUri = curContext.Request.Url;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private void lookUpBaseFileName()
        {
            try
            {
                if (CallInWebServer)
                {
                    //文件服务器运行在Web服务器进程内
                    baseFilePath = HttpContext.Current.Server.MapPath("~/");
                    baseFilePath = baseFilePath.Remove(baseFilePath.Length - 2);           //去除最后两个字符
                    string[] dirs = baseFilePath.Split('\\');
                    string tmp = "";
                    for (int i = 0; i < dirs.Length - 1; i++)
                    {
                        if (i != 0)
                            tmp += "\\";
                        tmp += dirs[i];
                    }
                    //文件配置信息目录
                    baseFilePath = tmp + "\\appServer\\";
                }
                if (baseFilePath == null || !System.IO.Directory.Exists(baseFilePath))
                {
                    //文件服务器运行在独立进程上或者不能取到web符目录时:例如开发环境中运行文件服务器程序时
                    baseFilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..\\");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Creates baseFilePath as a directory only when it is non-blank and missing; a null, empty
        /// or whitespace path is left alone, and a failed CreateDirectory is swallowed so type
        /// initialization cannot fail here.
        /// </summary>
        private void EnsureBaseFileName()
        {
            if (baseFilePath != null && baseFilePath.Trim().Length > 0 && !System.IO.Directory.Exists(baseFilePath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(baseFilePath);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// This combines path with the folder "Log" next to the assembly. The shared baseFilePath
        /// set through Configuate or BaseFilePath is left as it is.
        /// </summary>
        public static string getAbsolutePath(string path)
        {
            // The loaded assembly's file path has the file name swapped for "Log", e.g.
            // <dir>\UpgradeAccout.dll becomes <dir>\Log, and path is combined under it, so "logs"
            // gives <dir>\Log\logs; a rooted path is returned by Path.Combine as it is.
            string logFilePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            logFilePath = logFilePath.Replace("UpgradeAccout.dll", "Log");
            // Location is empty for an assembly loaded from bytes; Replace then yields an empty
            // string, and path is returned unchanged.
            if (logFilePath == null || logFilePath.Length < 1)
            {
                return path;
            }
            string rs = System.IO.Path.Combine(logFilePath, path);
            return rs;
        }

        /// <summary>
        /// A null argument or one that is not an existing directory is ignored silently and the
        /// previous baseFilePath is kept; no folder is created here.
        /// </summary>
        public static void Configuate(string path)
        {
            if (path != null && System.IO.Directory.Exists(path))
            {
                baseFilePath = path;
            }
        }

        /// <summary>
        /// Resolves this host's name through DNS and walks all its addresses; each IPv4 address
        /// overwrites ip, so the last IPv4 entry is returned, or an empty string when there is
        /// none. IPv6 addresses are skipped, and DNS exceptions are not caught.
        /// </summary>
        public static string GetWebIP()
        {
            string hostName = System.Net.Dns.GetHostName();
            System.Net.IPHostEntry ipadrlist = System.Net.Dns.GetHostEntry(hostName);
            string ip = String.Empty;
            if (ipadrlist.AddressList.Length > 0)
            {
                foreach (System.Net.IPAddress ipa in ipadrlist.AddressList)
                {
                    if (ipa.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        ip = ipa.ToString();
                    }
                }
            }
            return ip;
        }

        /// <summary>
        /// Tries HttpContext.Current first, then an HttpContext stored under the "Current" key of
        /// the remoting CallContext; if neither exists, the port is 0.
        /// </summary>
        public static int GetWebPort()
        {
            int port = 0;
            if (HttpContext.Current != null)
            {
                port = HttpContext.Current.Request.Url.Port;
            }
            else
            {
                HttpContext tmpContext = System.Runtime.Remoting.Messaging.CallContext.GetData("Current") as HttpContext;
                if (tmpContext != null)
                    port = tmpContext.Request.Url.Port;
            }
            return port;
        }

        /// <summary>
        /// Same lookup order as GetWebPort, returning the request's application path, e.g. "/" for
        /// a site root, or an empty string when there is no context.
        /// </summary>
        public static string GetVirtualPath()
        {
            string VirtualPath = "";
            if (HttpContext.Current != null)
            {
                VirtualPath = HttpContext.Current.Request.ApplicationPath;
            }
            else
            {
                HttpContext tmpContext = System.Runtime.Remoting.Messaging.CallContext.GetData("Current") as HttpContext;
                if (tmpContext != null)
                    VirtualPath = tmpContext.Request.ApplicationPath;
            }
            return VirtualPath;
        }
    }
}
