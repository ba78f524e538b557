/*
 * Turns JSON text into values whose members and indexes resolve at run time. JavaScriptSerializer
 * builds plain dictionaries and object arrays. Wrap puts each one in a DynamicObject wrapper only
 * when a member access, index or enumeration reaches it, so nested data stays in the serializer's
 * own containers. Both wrappers share Wrap and ToJson and hold those containers by reference.
 */
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Web.Script.Serialization;

namespace UpgradeAccout.Base
{
    /// <summary>
    /// 把JSON文本解析为dynamic：成员不存在时为null，嵌套对象的ToString()为其JSON文本
    /// </summary>
    public static class JSONParser
    {
        /// <summary>
        /// As an extension on string it is called as json.Dynamic(); a top-level number, string or
        /// boolean comes back as the bare value, unwrapped.
        /// </summary>
        public static dynamic Dynamic(this string json)
        {
            return Wrap(new JavaScriptSerializer().DeserializeObject(json));
        }

        private static object Wrap(object value)
        {
            if (value is Dictionary<string, object>)
            {
                return new DynamicJsonObject((Dictionary<string, object>)value);
            }
            if (value is object[])
            {
                return new DynamicJsonArray((object[])value);
            }
            return value;
        }

        private static string ToJson(object value)
        {
            return new JavaScriptSerializer().Serialize(value);
        }

        private class DynamicJsonObject : DynamicObject
        {
            private readonly Dictionary<string, object> _dic;

            public DynamicJsonObject(Dictionary<string, object> dic)
            {
                _dic = dic;
            }

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                object value;
                // Returning true for every name means an absent key yields null instead of a
                // RuntimeBinderException; a key holding JSON null reads the same way, so the two
                // cannot be told apart here.
                result = _dic.TryGetValue(binder.Name, out value) ? Wrap(value) : null;
                return true;
            }

            public override bool TryConvert(ConvertBinder binder, out object result)
            {
                result = _dic;
                // A cast to Dictionary<string, object>, or to an interface it implements, returns
                // the underlying dictionary itself; any other target type makes the binder throw.
                return binder.Type.IsAssignableFrom(_dic.GetType());
            }

            public override string ToString()
            {
                return ToJson(_dic);
            }
        }

        private class DynamicJsonArray : DynamicObject, IEnumerable
        {
            private readonly object[] _items;

            public DynamicJsonArray(object[] items)
            {
                _items = items;
            }

            public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
            {
                // The index is unboxed as int, so only an int index works; an out-of-range index
                // throws IndexOutOfRangeException.
                result = Wrap(_items[(int)indexes[0]]);
                return true;
            }

            /// <summary>
            /// Implementing IEnumerable lets foreach walk the array, with each item wrapped as it
            /// is yielded.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                foreach (object item in _items)
                {
                    yield return Wrap(item);
                }
            }

            public override string ToString()
            {
                return ToJson(_items);
            }
        }
    }
}
