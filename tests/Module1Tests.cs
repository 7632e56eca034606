/*
 * xUnit tests call Module1 members directly, mostly through raw pointers. A copies ANSI inputs
 * into unmanaged memory, and handles come from the stubbed Win32 calls. The mutex test needs a
 * second long-running task, because mutex ownership is per thread. The watcher test uses a
 * short-lived child process as the parent.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

public unsafe class Module1Tests
{
    static sbyte* A(string s) => (sbyte*)Marshal.StringToHGlobalAnsi(s);

    [Fact]
    public void HexCharValue()
    {
        Assert.Equal(7, Module1.HexCharValue((sbyte)'7'));
        Assert.Equal(12, Module1.HexCharValue((sbyte)'c'));
        Assert.Equal(15, Module1.HexCharValue((sbyte)'F'));
        // 'g' is not a hex digit and yields 16, one past the largest digit value.
        Assert.Equal(16, Module1.HexCharValue((sbyte)'g'));
    }

    [Fact]
    public void Utf8RoundTrip()
    {
        int n, m;
        fixed (char* p = "a\u00e9\u20ac")
        {
            sbyte* b = Module1.ToUtf8(p, 3, &n);
            // In UTF-8, 'a' takes 1 byte, é takes 2 and € takes 3, so n is 6.
            Assert.Equal(6, n);
            Assert.Equal("a\u00e9\u20ac", new string(Module1.FromUtf8(b, n, &m), 0, m));
        }
    }

    [Fact]
    public void Numbers()
    {
        // The expected 42 from " 42ab" means leading blanks are skipped and parsing stops at the
        // first non-digit. 5000000000 exceeds uint.MaxValue, so it is checked through ToUInt64.
        fixed (char* a = " 42ab", b = "5000000000")
        {
            std.ff x = new std.ff { s = new std.ij { p = a } }, y = new std.ff { s = new std.ij { p = b } };
            Assert.Equal(42u, Module1.ToUInt32(&x));
            Assert.Equal(5000000000ul, Module1.ToUInt64(&y));
        }
    }

    [Fact]
    public void AnsiStrings()
    {
        sbyte* buf = stackalloc sbyte[16];
        Module1.StrCatA(Module1.StrCpyA(buf, A("ab")), A("cde"));
        Assert.Equal("abcde", new string(buf));
        Assert.Equal(5, Module1.StrLenA(buf));
    }

    [Fact]
    public void ResolutionOption()
    {
        Assert.Equal("--char", Module1.GetResolutionOption("char"));
        Assert.Equal("--word", Module1.GetResolutionOption(null));
    }

    [Fact]
    public void NamedMutex()
    {
        Ixreto.xv.Locker l = new Ixreto.xv.Locker { hMutex = Module1.CreateNamedMutex(A("Tests.Mutex")) };
        IntPtr h = (IntPtr)l.hMutex;
        // The wait runs on its own thread because a wait on the thread that already holds the
        // mutex would re-enter it rather than block.
        Func<uint> other = () => Task.Factory.StartNew(() => Module1.WaitForSingleObject((void*)h, 0), TaskCreationOptions.LongRunning).Result;
        Assert.Equal(0u, Module1.WaitForSingleObject(l.hMutex, 0));
        // While the test thread holds the mutex, the other thread's zero-timeout wait fails at
        // once.
        Assert.Equal(258u, other());
        Module1.ReleaseLock(&l);
        Assert.Equal(0u, other());
    }

    [Fact]
    public void WatcherWaitsForParent()
    {
        Process child = Process.Start("sleep", "0.3");
        Module1.ghParent = Module1.OpenProcess(0x100000u, 0, (uint)child.Id);
        Module1.gbDisableTerminate = true;
        // watcher blocks until the 0.3 s sleep process exits, then returns 0.
        Assert.Equal(0u, Module1.watcher(null));
        Assert.True(child.HasExited);
    }

    [Fact]
    public void MessageWindowClosesForm()
    {
        Form form = new Form();
        Module1.ghForm = (HWND__*)form.Handle;
        Module1.MessageWindow w = new Module1.MessageWindow();
        w.CreateControl();
        // 32773 is WM_APP + 5, an ordinary message; 32772 (WM_APP + 4) closes the form.
        Module1.SendMessage((HWND__*)w.Handle, 32773u, 0ul, 0L);
        Assert.False(form.IsDisposed);
        Module1.SendMessage((HWND__*)w.Handle, 32772u, 0ul, 0L);
        Assert.True(form.IsDisposed);
    }
}
