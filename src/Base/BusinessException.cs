/*
 * Defines an exception for business errors that carries an error code, a detail message, a user
 * field name, an operating value, code parameters and an icon level. These values are kept in the
 * inherited Exception.Data dictionary under fixed string keys, not in fields. Each getter reads
 * its key and returns null when the key is absent, or ErrorIcon.Error for the icon. Each setter
 * overwrites an existing key, or adds the key only for a non-null value. The icon is held as a
 * byte, converted both ways by ErrorLibary, and a lazily created list lets one exception gather
 * others.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UpgradeAccout.Base
{
    /// <summary>
    /// 业务异常
    /// </summary>
    [Serializable]
    public class BusinessException : System.Exception
    {

        /// <summary>
        /// Backing list for BusinessExceptions; it stays null until the getter is first read.
        /// </summary>
        private IList<BusinessException> businessExceptions;

        /// <summary>
        /// Never returns null: the first read creates an empty list and later reads return that
        /// same instance, so callers add child exceptions straight into it.
        /// </summary>
        public IList<BusinessException> BusinessExceptions
        {
            get
            {
                if (businessExceptions == null)
                {
                    businessExceptions = new List<BusinessException>();
                }

                return businessExceptions;
            }
        }

        /// <summary>
        /// 错误图标
        /// </summary>
        public ErrorIcon ErrorIcon
        {
            get
            {
                // The stored value is unboxed as a byte, so anything other code writes under
                // "erroricon" must be a boxed byte or the cast throws InvalidCastException.
                if (this.Data.Contains("erroricon"))
                {
                    return ErrorLibary.GetErrorIconEnumValue((System.Byte)(this.Data["erroricon"]));
                }
                else
                    return ErrorIcon.Error;
            }
            set
            {
                // Stores the byte code rather than the enum, e.g. Warning is kept as 0x01 and read
                // back as Warning.
                if (this.Data.Contains("erroricon"))
                {
                    this.Data["erroricon"] = ErrorLibary.GetErrorIconValue(value);
                }
                else
                    this.Data.Add("erroricon", ErrorLibary.GetErrorIconValue(value));
            }
        }
        /// <summary>
        /// 错误代码
        /// </summary>
        public string ErrorCode
        {
            get
            {
                // Data keys compare exactly, so "errorCode" here and in the setter must stay
                // spelled the same, as must the lowercase "erroricon".
                if (this.Data.Contains("errorCode"))
                {
                    return (System.String)this.Data["errorCode"];
                }
                else
                    return null;
            }
            set
            {
                // Assigning null to an absent key adds nothing and the getter still returns null,
                // while assigning null to a present key keeps the key with a null value; the other
                // string properties follow the same rule.
                if (this.Data.Contains("errorCode"))
                {
                    this.Data["errorCode"] = value;
                }
                else if (value != null)
                {
                    this.Data.Add("errorCode", value);
                }
            }

        }
        /// <summary>
        /// 详细消息
        /// </summary>
        public string DetailMessage
        {
            get
            {
                if (this.Data.Contains("detailMessage"))
                {
                    return (System.String)this.Data["detailMessage"];
                }
                else
                    return null;

            }
            set
            {
                if (this.Data.Contains("detailMessage"))
                {
                    this.Data["detailMessage"] = value;
                }
                else if (value != null)
                {
                    this.Data.Add("detailMessage", value);
                }
            }
        }
        /// <summary>
        /// 用户字段名称
        /// </summary>
        public string UserFieldName
        {
            get
            {
                if (this.Data.Contains("userFieldName"))
                {
                    return (System.String)this.Data["userFieldName"];
                }
                else
                    return null;
            }
            set
            {
                if (this.Data.Contains("userFieldName"))
                {
                    this.Data["userFieldName"] = value;
                }
                else if (value != null)
                {
                    this.Data.Add("userFieldName", value);
                }
            }
        }

        /// <summary>
        /// 操作值
        /// </summary>
        public string OperatingValue
        {
            get
            {
                if (this.Data.Contains("operatingValue"))
                {
                    return (System.String)this.Data["operatingValue"];
                }
                else
                    return null;
            }
            set
            {
                if (this.Data.Contains("operatingValue"))
                {
                    this.Data["operatingValue"] = value;
                }
                else if (value != null)
                {
                    this.Data.Add("operatingValue", value);
                }
            }
        }
        /// <summary>
        /// 错误代码中的参数。
        /// </summary>
        public IList<string> Variables
        {
            get
            {
                if (this.Data.Contains("variables"))
                {
                    // Returns the list object held in Data, not a copy, so changes made to it show
                    // on the exception.
                    return (IList<string>)this.Data["variables"];
                }
                else
                    return null;
            }
            set
            {
                if (this.Data.Contains("variables"))
                {
                    this.Data["variables"] = value;
                }
                else if (value != null)
                {
                    this.Data.Add("variables", value);
                }
            }
        }


        /// <summary>
        /// Leaves every Data-backed property unset, so they read as null and the icon as Error.
        /// </summary>
        public BusinessException()
        { }

        public BusinessException(string errorCode)
        {
            this.ErrorCode = errorCode;
        }


        /// <summary>
        /// With two string arguments this overload wins over (message, inner), e.g. new
        /// BusinessException("E01", "abc") sets ErrorCode "E01" and OperatingValue "abc" and
        /// Message keeps the base default; a literal null second argument is ambiguous with the
        /// (string, Exception) overload and needs a cast.
        /// </summary>
        public BusinessException(string errorCode, string operatingValue)
        {
            this.ErrorCode = errorCode;
            this.OperatingValue = operatingValue;
        }

        /// <summary>
        /// Argument order is code, message, detail; message and inner exception go to the base
        /// class, the rest to Data.
        /// </summary>
        public BusinessException(string errorCode, string message, string detailMessage, Exception e)
            : base(message, e)
        {
            this.ErrorCode = errorCode;
            this.DetailMessage = detailMessage;
        }

        /// <summary>
        /// Detail comes before operating value and user field name here, unlike the six-argument
        /// overload, and no message is passed on.
        /// </summary>
        public BusinessException(string errorCode, string detailMessage, string operatingValue, string userFieldName)
        {
            this.ErrorCode = errorCode;
            this.OperatingValue = operatingValue;
            this.UserFieldName = userFieldName;
            this.DetailMessage = detailMessage;
        }

        public BusinessException(string message, Exception e)
            : base(message, e)
        { }

        /// <summary>
        /// Message comes first and the code second here, the reverse of the four-argument overload
        /// above.
        /// </summary>
        public BusinessException(string message, string errorCode, Exception e)
            : base(message, e)
        {
            this.ErrorCode = errorCode;
        }

        public BusinessException(string errorCode, string message, string detailMessage, Exception e, string userFieldName, string operatingValue)
            : base(message, e)
        {
            this.ErrorCode = errorCode;
            this.DetailMessage = detailMessage;
            this.UserFieldName = userFieldName;
            this.OperatingValue = operatingValue;
        }

        /// <summary>
        /// Restores the base Exception state, which includes the Data dictionary, so the properties
        /// stored there come back after deserialization.
        /// </summary>
        protected BusinessException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }


    }
}
