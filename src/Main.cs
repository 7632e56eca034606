/*
 * Main opens the process whose id is args[0], starts watcher on a background thread, stores a new
 * form's handle in ghForm and creates a MessageWindow, which passes every message to
 * MessageWindowProc and returns its result. It then runs the form's message loop. gok and gon
 * convert text between UTF-16 and a given code page into unmanaged, zero-terminated buffers.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

internal partial class Module1
{
    internal static unsafe void* ghParent;
    internal static unsafe HWND__* ghForm;
    internal static bool gbDisableTerminate;
    internal static uint gWatcherWait = 1000;

    /// <summary>
    /// The caller owns the AllocHGlobal buffer and frees it with Marshal.FreeHGlobal, and *pOutLen
    /// excludes the terminating zero.
    /// </summary>
    internal static unsafe sbyte* gok(uint codePage, char* pIN, int inLen, int* pOutLen)
    {
        Encoding e = Encoding.GetEncoding((int)codePage);
        int n = *pOutLen = e.GetByteCount(pIN, inLen);
        byte* r = (byte*)Marshal.AllocHGlobal(n + 1);
        e.GetBytes(pIN, inLen, r, n);
        r[n] = 0;
        return (sbyte*)r;
    }

    internal static unsafe char* gon(uint codePage, sbyte* pIN, int inByteLen, int* pOutLen)
    {
        Encoding e = Encoding.GetEncoding((int)codePage);
        int n = *pOutLen = e.GetCharCount((byte*)pIN, inByteLen);
        // The 2 * n + 2 bytes hold n UTF-16 chars plus the terminating '\0'.
        char* r = (char*)Marshal.AllocHGlobal(2 * n + 2);
        e.GetChars((byte*)pIN, inByteLen, r, n);
        r[n] = '\0';
        return r;
    }

    [STAThread]
    internal static unsafe void Main(string[] args)
    {
        try
        {
            // 0x100000 is SYNCHRONIZE, all that watcher's wait needs.
            ghParent = OpenProcess(0x100000u, 0, uint.Parse(args[0]));
        }
        catch (Exception ex)
        {
            ShowError("Usage: Module1 <parent process id>", ex);
            return;
        }
        // As a background thread, it does not keep the process running after Application.Run
        // returns.
        new Thread(() => watcher(null)) { IsBackground = true }.Start();
        Form form = new Form();
        ghForm = (HWND__*)form.Handle;
        new MessageWindow().CreateControl();
        Application.Run(form);
    }

    internal class MessageWindow : Control
    {
        protected override unsafe void WndProc(ref Message m)
        {
            m.Result = (IntPtr)MessageWindowProc((HWND__*)m.HWnd, (uint)m.Msg, (ulong)(long)m.WParam, (long)m.LParam);
        }
    }
}

namespace Ixreto
{
    internal struct xv
    {
        internal unsafe struct Locker
        {
            internal void* hMutex;
        }
    }
}
