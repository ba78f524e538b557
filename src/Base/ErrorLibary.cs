/*
 * Converts the ErrorIcon levels to and from the byte codes BusinessException keeps in its Data,
 * and holds a shared session-timeout message.
 */
using System;

namespace UpgradeAccout.Base
{
    [Serializable]
    public class ErrorLibary
    {
        /// <summary>
        /// Static and not readonly, so any code can replace the text for every user of the class.
        /// </summary>
        public  static string SessionErrorInfo ="长时间未操作，请重新登录!";                    

        /// <summary>
        /// 错误图标转为枚举值
        /// </summary>
        /// <param name="ei">错误图标</param>
        /// <returns></returns>
        public static byte GetErrorIconValue(ErrorIcon ei)
        {
            // Information is 0x00, Warning 0x01, Error 0x02 and FatalError 0x03, and any other
            // enum value is stored as 0x02.
            if (ei == ErrorIcon.Error)
                return 0x02;
            else if (ei == ErrorIcon.FatalError)
                return 0x03;
            else if (ei == ErrorIcon.Warning)
                return 0x01;
            else if (ei == ErrorIcon.Information)
                return 0x00;
            else return 0x02;

        }

        public static ErrorIcon GetErrorIconEnumValue(byte errorIconCode)
        {
            // Inverse of GetErrorIconValue, so the four named levels round-trip, and bytes above
            // 0x03 read as Error.
            if (errorIconCode == 0x02)
                return ErrorIcon.Error;
            else if (errorIconCode == 0x03)
                return ErrorIcon.FatalError;
            else if (errorIconCode == 0x01)
                return ErrorIcon.Warning;
            else if (errorIconCode == 0x00)
                return ErrorIcon.Information;
            else return ErrorIcon.Error;
        }
    }
}
