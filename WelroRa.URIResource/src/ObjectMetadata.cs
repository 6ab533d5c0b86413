using System.Collections.Generic;

namespace WelroRa.URIResource
{
    /// <summary>
    /// 类型的元数据: the public properties and fields of a type, as JsonMapper caches them
    /// </summary>
    class ObjectMetadata
    {
        /// <summary>
        /// The number of properties, fields not counted.
        /// </summary>
        public int AllPropertyCount;
        public bool IsDictionary;
        /// <summary>
        /// Properties and fields by name.
        /// </summary>
        public IDictionary<string, PropertyMetadata> Properties;
    }
}
