using System;
using System.Runtime.InteropServices;

namespace priraZo
{
    /// <summary>
    /// office 接口
    /// </summary>
    [ComVisible(true)]
    [Guid("BD7EAE01-6F5D-4d22-8D9A-D061A12380BC")]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    public interface IOffice
    {
        /// <summary>
        /// 主方法
        /// </summary>
        [DispId(1)]
        void run();
        /// <summary>
        /// 退出方式
        /// </summary>
        [DispId(2)]
        void close();
        /// <summary>
        /// 指定单元格的内容
        /// </summary>
        /// <param name="cells">单元格格式{1,1}</param>
        [DispId(3)]
        string readexcel(string cells);
        /// <summary>
        /// 读取含指定字符的下一段整段文字
        /// </summary>
        /// <param name="cells">查找的词语</param>
        [DispId(4)]
        string readword(string cells);
        /// <summary>
        /// 打印
        /// </summary>
        [DispId(5)]
        void print();
        /// <summary>
        /// 至PDF
        /// </summary>
        [DispId(6)]
        void epdoc();
        /// <summary>
        /// DispId values must stay fixed, since late-bound COM clients call members by these
        /// numbers.
        /// </summary>
        [DispId(7)]
        string parse(string rules);
    }

    [ComVisible(true)]
    [Guid("B6C76E1F-5D8A-4ff7-9125-44B37C7FE088")]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface IOfficeEvent
    {
        /// <summary>
        /// Dispatch-only interface, usable as a COM event source; OnClose uses DispId 21, apart
        /// from IOffice's ids.
        /// </summary>
        [DispId(21)]
        void OnClose();
    }
}
