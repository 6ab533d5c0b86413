/*
 * Wraps one object so that its properties and methods can be reached by name at run time through
 * Type.InvokeMember, which is how CMD drives Word and Excel. Each call returns a plain object,
 * which callers wrap in a new COMObj to go one level deeper. Release frees the COM reference and
 * clears the field.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace priraZo
{
    public class COMObj : IDisposable
    {
        //
        // Members
        //

        //  obj
        private object obj;

        //
        // Constructors
        // 

        public COMObj() { obj = null; }

        /// <summary>
        /// Accepts null as well; any call on a wrapper whose object is null throws
        /// NullReferenceException from obj.GetType().
        /// </summary>
        public COMObj(object obj) { this.obj = obj; }

        //
        // Properties
        // 

        /// <summary>
        /// 判断对象是否为空
        /// </summary>
        public bool IsEmpty { get { return obj == null; } }

        /// <summary>
        /// 对象
        /// </summary>
        public object Instance { get { return obj; } }

        //
        // Method
        // 

        /// <summary>
        /// 获取属性
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public object getProperty(string propertyName, params object[] args)
        {
            // Extra args act as property indexes, as when Item is given a sheet number. With no
            // args this is a plain get.
            return obj.GetType().InvokeMember(propertyName, BindingFlags.GetProperty, null, obj, args);
        }

        /// <summary>
        /// 设置属性
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public void setProperty(string propertyName, object value)
        {
            // The value goes into a one-element array because a property set takes exactly one
            // argument.
            obj.GetType().InvokeMember(propertyName, BindingFlags.SetProperty, null, obj, new object[] { value });
        }

        /// <summary>
        /// 调用方法
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public object invokeMethod(string methodName, params object[] args)
        {
            // Arguments are positional, and Missing.Value fills a skipped optional parameter, as
            // in the Word Find call.
            return obj.GetType().InvokeMember(methodName, BindingFlags.InvokeMethod, null, obj, args);
        }

        /// <summary>
        /// 释放对象
        /// </summary>
        public void Release()
        {
            // ReleaseComObject throws ArgumentException when obj isn't a COM object. Clearing the
            // field makes a second call do nothing.
            if (obj != null) { Marshal.ReleaseComObject(obj); obj = null; }
        }

        /// <summary>
        /// Lets a wrapper sit in a using block; it behaves the same as Release.
        /// </summary>
        public void Dispose() { Release(); }
    }
}
