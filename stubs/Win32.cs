// Stand-in for the Windows API, C runtime and C++ wide string, in managed code; handles are GCHandles.
using System;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

internal struct HWND__ { }

namespace std
{
    internal unsafe struct ij { internal char* p; }
    internal struct ff { internal ij s; }
}

internal partial class Module1
{
    static unsafe void* H(object o) => (void*)GCHandle.ToIntPtr(GCHandle.Alloc(o));
    static unsafe object O(void* h) => GCHandle.FromIntPtr((IntPtr)h).Target;
    static unsafe NativeWindow W(HWND__* h) => NativeWindow.FromHandle((IntPtr)h);

    internal static unsafe char* ebs(std.ij* s) => s->p;
    internal static unsafe int _wtoi(char* s) => (int)_wtoi64(s);
    internal static unsafe long _wtoi64(char* s)
    {
        while (char.IsWhiteSpace(*s)) s++;
        bool neg = *s == '-';
        if (neg || *s == '+') s++;
        long v = 0;
        while (*s >= '0' && *s <= '9') v = v * 10 + *s++ - '0';
        return neg ? -v : v;
    }

    internal static unsafe int lstrlenA(sbyte* p) { int n = 0; while (p[n] != 0) n++; return n; }
    internal static unsafe sbyte* lstrcpyA(sbyte* d, sbyte* s) { int i = 0; while ((d[i] = s[i]) != 0) i++; return d; }
    internal static unsafe sbyte* lstrcatA(sbyte* d, sbyte* s) { lstrcpyA(d + lstrlenA(d), s); return d; }

    internal static unsafe void* CreateMutexA(void* attributes, int bInitialOwner, sbyte* name) => H(new Mutex(bInitialOwner != 0, new string(name)));
    /// <summary>
    /// Releasing a mutex that the calling thread does not own throws here, where Windows returns
    /// zero.
    /// </summary>
    internal static unsafe int ReleaseMutex(void* h) { ((Mutex)O(h)).ReleaseMutex(); return 1; }
    /// <summary>
    /// Only name and sizeLow are used, unlike Windows, which also uses the file handle, the
    /// protection flags and the high size word.
    /// </summary>
    internal static unsafe void* CreateFileMappingA(void* file, void* attributes, uint protect, uint sizeHigh, uint sizeLow, sbyte* name) => H(MemoryMappedFile.CreateOrOpen(new string(name), sizeLow));
    internal static unsafe void* OpenProcess(uint access, int inherit, uint pid) => H(Process.GetProcessById((int)pid));
    internal static unsafe void* GetCurrentProcess() => (void*)-1;
    internal static unsafe int CloseHandle(void* h) { GCHandle.FromIntPtr((IntPtr)h).Free(); return 1; }
    internal static void Sleep(uint ms) => Thread.Sleep((int)ms);

    internal static unsafe uint WaitForSingleObject(void* h, uint ms)
    {
        // 258 is WAIT_TIMEOUT; uint.MaxValue (INFINITE) is -1 to WaitOne.
        if (O(h) is WaitHandle w) return w.WaitOne((int)ms) ? 0u : 258u;
        // Mono's WaitForExit returns at once for a process that it did not start: poll instead.
        for (long t = 0; !((Process)O(h)).HasExited; t += 50)
        {
            if (t >= ms) return 258u;
            Thread.Sleep(50);
        }
        return 0u;
    }

    /// <summary>
    /// A process other than the current one is killed without the given exit code, which Windows
    /// would set.
    /// </summary>
    internal static unsafe int TerminateProcess(void* h, uint code)
    {
        if ((long)h == -1) Environment.Exit((int)code);
        ((Process)O(h)).Kill();
        return 1;
    }

    internal static unsafe long SendMessageW(HWND__* h, uint msg, ulong wParam, long lParam)
    {
        object[] a = { Message.Create((IntPtr)h, (int)msg, (IntPtr)(long)wParam, (IntPtr)lParam) };
        NativeWindow w = W(h);
        if (w == null) return 0;
        typeof(NativeWindow).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, a);
        return (long)((Message)a[0]).Result;
    }

    internal static unsafe long DefWindowProcW(HWND__* h, uint msg, ulong wParam, long lParam)
    {
        Message m = Message.Create((IntPtr)h, (int)msg, (IntPtr)(long)wParam, (IntPtr)lParam);
        W(h).DefWndProc(ref m);
        return (long)m.Result;
    }

    internal static unsafe int DestroyWindow(HWND__* h) { W(h).DestroyHandle(); return 1; }
    internal static unsafe int IsWindow(HWND__* h) => W(h) != null ? 1 : 0;
}
