/*
 * Marker attribute with no data, allowed once on a class, property or field, for serialization
 * code to find by reflection.
 */
using System;

namespace UpgradeAccout.Base
{

    /// <summary>
    /// 对于标记为[AjaxNonSerializable()]的类和属性不会Json化
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class AjaxNonSerializableAttribute : Attribute
    {
        public AjaxNonSerializableAttribute() { }
    }
}
