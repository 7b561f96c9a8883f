/*
 * Mirrors the Win32 COPYDATASTRUCT layout: a tag, a byte count, then a data pointer.
 */
using System;

namespace DealOffice
{
    /// <summary>
    /// Win32 WM_COPYDATA的数据结构，随SendMessage发给调用程序
    /// </summary>
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }
}
