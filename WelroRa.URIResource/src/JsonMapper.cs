#region Header
//
// JsonMapper.cs
//   JSON to .Net object and object to JSON conversions.
//
/// <summary> 
///  主要处理向List&Lt;T>或者Dictionary&Lt;string,string> 解析
/// </summary>
#endregion
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace WelroRa.URIResource
{
    /// <summary>
    /// JSON分析器
    /// </summary>
    public class JsonMapper
    {
        /// <summary>
        /// Filled lazily per type by AddObjectMetadata and only read afterwards; entries are never
        /// removed. It is a concurrent dictionary, so reads need no lock while another thread adds.
        /// </summary>
        static private IDictionary<Type, ObjectMetadata> object_metadata;
        /// <summary>
        /// Guards the re-check and insert in AddObjectMetadata, so two threads that build metadata
        /// for the same type leave one entry; the static constructor creates it before any use.
        /// </summary>
        private static readonly object object_metadata_lock ;
        /// <summary>
        /// 简单类型
        /// </summary>
        private static List<Type> simpletype_array;

        /// <summary>
        /// Collects a type's public properties and then its public fields by reflection into one
        /// name-keyed table, which ToObject and ParseFromJsonData both walk.
        /// </summary>
        private static void AddObjectMetadata(Type type)
        {
            // Skips the reflection work for cached types; two threads can still both pass this
            // check, which is why the insert below checks again under the lock.
            if (object_metadata.ContainsKey(type))
                return;

            ObjectMetadata data = new ObjectMetadata();

            data.AllPropertyCount = 0;
            // Dictionary<TKey,TValue> and Hashtable both implement the non-generic IDictionary, so
            // both get this flag.
            if (type.GetInterface("System.Collections.IDictionary") != null)
                data.IsDictionary = true;

            data.Properties = new Dictionary<string, PropertyMetadata>();
            foreach (PropertyInfo p_info in type.GetProperties())
            {
                PropertyMetadata p_data = new PropertyMetadata();
                p_data.Info = p_info;
                p_data.Type = p_info.PropertyType;

                data.Properties.Add(p_info.Name, p_data);
                // Only properties are counted, not fields, so AllPropertyCount == 0 means the type
                // has no public properties; ToObject reads fields only in that case.
                data.AllPropertyCount++;
            }

            foreach (FieldInfo f_info in type.GetFields())
            {
                PropertyMetadata p_data = new PropertyMetadata();
                p_data.Info = f_info;
                p_data.IsField = true;
                p_data.Type = f_info.FieldType;

                data.Properties.Add(f_info.Name, p_data);
            }

            // 以线程安全讲字段存入字典
            lock (object_metadata_lock)
            {
                // The first thread to reach this point stores its metadata and any later one drops
                // its copy; a duplicate-key ArgumentException from Add is swallowed, so a lost
                // race is not an error.
                if (!object_metadata.ContainsKey(type))
                {
                    try
                    {
                        object_metadata.Add(type, data);
                    }
                    catch (System.ArgumentException)
                    { }
                }
            }
        }

        static JsonMapper()
        {
            // 初始化一个存放类型的list
            object_metadata_lock = new object();
            object_metadata = new ConcurrentDictionary<Type, ObjectMetadata>();
            simpletype_array = new List<Type>();

            // json中基本类型为:整数,浮点数,布尔值,字符串,null
            // 实际上的类型为 int ,long, float ,double ,bool ,string
            simpletype_array.Add( typeof(int) );
            simpletype_array.Add(typeof(Int64) );
            simpletype_array.Add( typeof(float) );
            simpletype_array.Add(typeof(double) );
            simpletype_array.Add( typeof(bool) );
            simpletype_array.Add( typeof(string));

            // Guid and DateTime are kept as scalars too: ToObject wraps them whole instead of
            // walking their members, and ParseFromJsonData builds list elements of these types
            // from text. Contains compares exact types, so short, decimal or int? are not treated
            // as simple.
            simpletype_array.Add(typeof(Guid));
            simpletype_array.Add(typeof(DateTime));
        }
        /// <summary>
        /// 读取json文件的内容
        /// </summary>
        /// <param name="reader">文件读取器</param>
        /// <returns></returns>
        private static IJsonWrapper ReadValue(JsonReader reader)
        {
            // Consumes exactly one token and returns the value it starts, recursing for array
            // items and object members, so the reader ends up just past that value. Null is
            // returned both for a JSON null and for the closing bracket of an array; the array
            // loop below uses that second case to stop. Tokens that match no branch return the new
            // JsonData with nothing set.
            reader.Read();
            //读取到json中的空类型
            if (reader.Token == JsonToken.ArrayEnd ||
                reader.Token == JsonToken.Null )
                return null;


            // 考虑到json中的类型包括:整数,浮点数,布尔值,字符串,null
            // 其他的类型都为对象或者数组,此处把采用的类型封装为JsonData
            IJsonWrapper instance = new JsonData();

            // Each cast below unboxes reader.Value, which must be boxed as exactly that type;
            // unboxing to another numeric type throws InvalidCastException.
            if( reader.Token == JsonToken.String)
            {
                //当值为字符串格式时:a:"b" 
                instance.SetString( (string) reader.Value);
                return instance;
            }

            if (reader.Token == JsonToken.Double)
            {
                //当值为:a:3.5
                instance.SetDouble((double)reader.Value); return instance;
            }

            if( reader.Token == JsonToken.Int)
            {
                //a:20;
                instance.SetInt((int)reader.Value); return instance;
            }

            if (reader.Token == JsonToken.Long)
            {
                instance.SetLong((long)reader.Value); return instance;
            }

            if( reader.Token == JsonToken.Boolean )
            {
                instance.SetBoolean((bool)reader.Value);
                return instance;
            }

            // 当值为数组格式,表示JsonType为数组
            if (reader.Token ==JsonToken.ArrayStart )
            {
                instance.SetJsonType(JsonType.Array);

                // 当值有多个时，再次读取，遍历添加数组中的数据
                while (true)
                {
                    IJsonWrapper item = ReadValue(reader);
                    // Both tests are needed: a JSON null element also comes back as null but with
                    // a Null token, so it is added. For "[1,null]": 1 is added, null is added,
                    // then the ArrayEnd read yields null and ends the loop.
                    if (reader.Token == JsonToken.ArrayEnd && item ==null)
                        break;
                    instance.Add(item);
                }
            }

            /// 当读取到 
            /// {
            ///     ... 值内容同字符串 ...
            /// }
            else if( reader.Token == JsonToken.ObjectStart )
            {
                instance.SetJsonType( JsonType.Object );

                // 获取内容，以Dictionary的格式保存 
                while(true)
                {
                    // Reads the member name token; an ObjectEnd here ends the object, and
                    // otherwise the name becomes the key and the following value is read
                    // recursively.
                    reader.Read();
                    if( reader.Token == JsonToken.ObjectEnd)
                        break;

                    // 键值对 a:b , 键: a ,值 b
                    string key = (string)reader.Value;

                    //递归遍历,保存数据到内存
                    ((System.Collections.IDictionary)instance)[key] = ReadValue(reader);
                }
            }
            return instance;
        }
        /// <summary>
        /// 转化为JsonData
        /// </summary>
        /// <param name="json">字符串对象</param>
        /// <returns>JsonData</returns>
        public static JsonData ToObject(string json)
        {
            // Input that is just null yields a null result, because ReadValue returns null for
            // that token.
            JsonReader reader = new JsonReader(json);
            return (JsonData)ReadValue(reader);
        }
        /// <summary>
        /// 将对象冲封装为JsonData
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static JsonData ToObject(object obj)
        {
            return ToObject(obj, null);
        }
        /// <summary>
        /// 将对象封装为JsonData格式
        /// </summary>
        /// <param name="obj">List、Dictinary或其他对象</param>
        /// <param name="convertor">对数组中每个元素转化结果调用的变换器</param>
        /// <returns>JsonData</returns>
        public static JsonData ToObject(object obj, JsonMapperConvertor convertor)
        {
            // Takes one of three paths by the runtime type: simple types are wrapped directly,
            // anything with a public GetEnumerator returning an IEnumerator becomes an array of
            // converted elements, and everything else becomes an object of its member values. A
            // null obj throws NullReferenceException at GetType.
            JsonData json_data;

            Type type = obj.GetType();

            // 首先判断是否为 简单类型
            if (simpletype_array.Contains(type))
                return new JsonData(obj);

            // 获取对象的GetEnumerator的方法
            MethodInfo m_info = type.GetMethod("GetEnumerator");

            //判断对象是否包含 GetEnumerator()方法
            if (m_info != null)
            {
                //根据调用创建的对象来调用对象的方法
                var enumerator = m_info.Invoke(obj, null) as System.Collections.IEnumerator;

                // Enumerating a Dictionary yields KeyValuePair items, and each one goes through
                // the member path as {"Key":...,"Value":...}, the shape that ParseFromJsonData's
                // Dictionary<string,string> branch reads back.
                if (enumerator != null)
                {
                        // JsonData(JsonType)
                        // 以JsonType为数组的方式保存数据
                        json_data = new JsonData(JsonType.Array);

                        while (enumerator.MoveNext())
                        {
                            //将值封装为JsonData对象
                            var value = ConvertToJsonData<Object>(enumerator.Current);
                            // The convertor receives each element's JsonData before it is
                            // appended, so it can change that element in place.
                            if (convertor != null) convertor(value);
                            json_data.inst_array.Add(value);
                        }

                        return json_data;
                }
            }

            AddObjectMetadata(type);

            ObjectMetadata ob_data = object_metadata[type];

            json_data = new JsonData(JsonType.Object);

            foreach (string prop_name in ob_data.Properties.Keys)
            {
                PropertyMetadata p_data = ob_data.Properties[prop_name];
                
                object value = null;

                // 只有在没有属性时才读取字段
                if (p_data.IsField && ob_data.AllPropertyCount == 0)
                {
                    value = ((FieldInfo)p_data.Info).GetValue(obj);
                }
                else if (!p_data.IsField)
                {
                    PropertyInfo p_info = (PropertyInfo)p_data.Info;
                    // Properties without a getter are skipped.
                    if (p_info.CanRead)
                        value = p_info.GetValue(obj, null);
                }

                // Null members are left out of the result, not written as JSON null.
                if (value != null)
                    json_data[prop_name] = new JsonData(value);
            }

            return json_data;
        }



        /// <summary>
        /// 将类型转化为JsonData类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <returns></returns>
        public static JsonData ConvertToJsonData<T>(T t)
        {
            // T only sets the static type; ToObject dispatches on the runtime type of t.
            return ToObject(t, null);
        }

        /// <summary>
        /// 将List列表转化为JsonData对象  提供指定的匿名方法来规定Json的内容
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ls">List类型的列表</param>
        /// <param name="usingAllProperties">是否使用指定的全部字段</param>
        /// <param name="func">指定完成转化的匿名方法</param>
        /// <returns></returns>
        public static JsonData ConvertToJsonDataUsingFunction<T>(List<T> ls, bool usingAllProperties, JsonMapperFunction<T> func)
        {
            // Each element starts as its full conversion or as an empty object, then func adds or
            // changes members on that JsonData; results keep the list's order.
            JsonData resultData = new JsonData(JsonType.Array);
            JsonData temp;
            foreach (var i in ls)
            {
                if (usingAllProperties)
                    temp = ConvertToJsonData(i);    //将其他的对象转化为JsonData类型
                else
                    temp = new JsonData(JsonType.Object);   //仅仅转化为JsonData对象

                func(i, temp);
                resultData.Add(temp);
            }

            return resultData;
        }

        /// <summary>
        /// 将字符串解析为对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="json">字符串参数</param>
        /// <returns></returns>
        public static T ParseFromJsonData<T>(string json) where T : new()
        {
            // Parses the text into JsonData first, then maps it onto T with the overload below.
            return ParseFromJsonData<T>(ToObject(json));
        }

        /// <summary>
        /// 将JsonData对象解析为对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jd"></param>
        /// <returns></returns>
        public static T ParseFromJsonData<T>(JsonData jd) where T : new()
        { 
            // Reference types get a fresh instance from new T(); value types start from their zero
            // value.
            // Held as object, so a struct is boxed once and SetValue below fills the value returned.
            object o = default(T)==null ? new T() : default(T);

            //判断类型
            if (o.GetType().Equals(typeof(Dictionary<string, string>)))
            {
                // Expects an array of {"Key","Value"} objects; Dictionary.Add throws
                // ArgumentException if a key repeats. Only the exact type
                // Dictionary<string,string> takes this branch.
                Dictionary<string, string> dic = o as Dictionary<string, string>;
                jd.inst_array.ForEach(v => 
                {
                    dic.Add(v["Key"].ToString(), v["Value"].ToString());
                });
            }
            else if (o is System.Collections.IList)
            {
                // A JsonData that is not an array leaves the list empty, and so does a list type
                // without exactly one generic argument, such as ArrayList.
                if (!jd.IsArray) return (T)o;

                var types = typeof(T).GetGenericArguments();

                if (types.Length != 1) return (T)o;

                var list = o as System.Collections.IList;

                // Simple element types are converted from the element's text, as members are below;
                // ParseFromJsonData can't take them: string has no new(), and an int element is no
                // JSON object with members to read.
                if (simpletype_array.Contains(types[0]))
                {
                    foreach (var element in jd.inst_array)
                        list.Add(types[0] == typeof(Guid) ? new Guid(element.ToString()) : Convert.ChangeType(element.ToString(), types[0]));
                    return (T)o;
                }
                
                // The Type[] argument selects the JsonData overload, not the string one;
                // MakeGenericMethod then throws ArgumentException if the element type lacks a
                // public parameterless constructor.
                MethodInfo m_info = typeof(JsonMapper).GetMethod("ParseFromJsonData", new Type[]{typeof(JsonData)});
                MethodInfo m_data = m_info.MakeGenericMethod(types[0]);

                foreach (var element in jd.inst_array)
                {
                    // Each element is parsed by a recursive call, so nested lists and lists of
                    // objects are filled one level at a time.
                    list.Add(m_data.Invoke(null, new object[] { element }));
                }

            }
            else
            {
                //根据当前成类型的名字与字段的名字按照Json的名字接着获取方法
                Type type = typeof(T);
                // Members are matched by exact name to the keys of the JSON object; both fields
                // and properties are set here, unlike ToObject, which reads fields only when there
                // are no properties.
                AddObjectMetadata(type);
                ObjectMetadata ob_data = object_metadata[type];

                foreach (var item in ob_data.Properties.Keys)
                {
                    PropertyMetadata p_data = ob_data.Properties[item];

                    // Members absent from the JSON keep the value they had after construction.
                    if (!jd.inst_object.ContainsKey(item)) continue;

                    if (p_data.IsField)
                    {
                        FieldInfo f_info = (FieldInfo)p_data.Info;

                        // Each value is converted from its text, so {"Age":"30"} and {"Age":30}
                        // both give 30 for an int member. Number and date parsing uses the current
                        // culture. Members of any type outside this chain, such as nested objects,
                        // enums or lists, are left unchanged.
                        if (p_data.Type.Equals(typeof(int)))
                            f_info.SetValue(o, Convert.ToInt32(jd[item].ToString()));
                        else if (p_data.Type.Equals(typeof(long)))
                            f_info.SetValue(o, Convert.ToInt64(jd[item].ToString()));
                        else if (p_data.Type.Equals(typeof(float)))
                            f_info.SetValue(o, Convert.ToSingle(jd[item].ToString()));
                        else if (p_data.Type.Equals(typeof(double)))
                            f_info.SetValue(o, Convert.ToDouble(jd[item].ToString()));
                        else if (p_data.Type.Equals(typeof(bool)))
                            f_info.SetValue(o, Convert.ToBoolean(jd[item].ToString()));
                        else if (p_data.Type.Equals(typeof(string)))
                            f_info.SetValue(o, jd[item].ToString());
                        else if (p_data.Type.Equals(typeof(byte[])))
                            f_info.SetValue(o, Convert.FromBase64String(jd[item].ToString()));
                        else if (p_data.Type.Equals(typeof(Guid)))
                            f_info.SetValue(o, new Guid(jd[item].ToString()));
                        else if (p_data.Type.Equals(typeof(DateTime)))
                        {
                            DateTime date = Convert.ToDateTime(jd[item].ToString());
                            f_info.SetValue(o, date);
                        }

                    }
                    else
                    {
                        PropertyInfo p_info = (PropertyInfo)p_data.Info;
                        // Read-only properties are skipped even if the JSON has a value for them.
                        if (!p_info.CanWrite)
                        {
                            continue;
                        }

                        // Same conversions as the field branch, written through the property
                        // setter with no index arguments.
                        if (p_data.Type.Equals(typeof(int)))
                            p_info.SetValue(o, Convert.ToInt32(jd[item].ToString()), null);
                        else if (p_data.Type.Equals(typeof(long)))
                            p_info.SetValue(o, Convert.ToInt64(jd[item].ToString()), null);
                        else if (p_data.Type.Equals(typeof(float)))
                            p_info.SetValue(o, Convert.ToSingle(jd[item].ToString()), null);
                        else if (p_data.Type.Equals(typeof(double)))
                            p_info.SetValue(o, Convert.ToDouble(jd[item].ToString()), null);
                        else if (p_data.Type.Equals(typeof(bool)))
                            p_info.SetValue(o, Convert.ToBoolean(jd[item].ToString()), null);
                        else if (p_data.Type.Equals(typeof(string)))
                            p_info.SetValue(o, jd[item].ToString(), null);
                        else if (p_data.Type.Equals(typeof(byte[])))
                            p_info.SetValue(o, Convert.FromBase64String(jd[item].ToString()), null);
                        else if (p_data.Type.Equals(typeof(Guid)))
                            p_info.SetValue(o, new Guid(jd[item].ToString()), null);
                        else if (p_data.Type.Equals(typeof(DateTime)))
                        {
                            DateTime date = Convert.ToDateTime(jd[item].ToString());
                            p_info.SetValue(o, date, null);
                        }
                    }
                }
            }

            return (T)o;
        }



    }
}
