using System;
using System.Reflection;

namespace WelroRa.URIResource
{
    /// <summary>
    /// 属性或字段的元数据
    /// </summary>
    class PropertyMetadata
    {
        /// <summary>
        /// A PropertyInfo, or a FieldInfo when IsField is set.
        /// </summary>
        public MemberInfo Info;
        public bool IsField;
        /// <summary>
        /// The property's or field's type.
        /// </summary>
        public Type Type;
    }
}
