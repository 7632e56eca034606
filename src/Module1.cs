using System;
using System.Windows.Forms;

internal partial class Module1
{
    internal static sbyte HexCharValue(sbyte c)
    {
        // Maps an ASCII hex digit to its value by subtracting '0'. The digits 0-9 give 0-9,
        // 'A'-'F' land on 17-22 and 'a'-'f' on 49-54. For example, 'c' is 99, and 99-48=51 gives
        // 12. The cast to byte turns negative sbytes into 128-255, so they fall through like any
        // other non-hex character.
        switch ((byte)c - '0')
        {
            case 0:
                return 0;
            case 1:
                return 1;
            case 2:
                return 2;
            case 3:
                return 3;
            case 4:
                return 4;
            case 5:
                return 5;
            case 6:
                return 6;
            case 7:
                return 7;
            case 8:
                return 8;
            case 9:
                return 9;
            case 17:
            case 49:
                return 10;
            case 18:
            case 50:
                return 11;
            case 19:
            case 51:
                return 12;
            case 20:
            case 52:
                return 13;
            case 21:
            case 53:
                return 14;
            case 22:
            case 54:
                return 15;
        }
        // 16 is one past the largest hex digit, marking the input as not a hex digit.
        return 16;
    }

    internal static unsafe sbyte* ToUtf8(char* pIN, int inLen, int* pOutLen)
    {
        // 65001 is the Windows UTF-8 code page, passed to gok with the caller's buffer and length
        // pointers.
        return gok(65001u, pIN, inLen, pOutLen);
    }

    internal static unsafe char* FromUtf8(sbyte* pIN, int inByteLen, int* pOutLen)
    {
        return gon(65001u, pIN, inByteLen, pOutLen);
    }

    internal static unsafe uint ToUInt32(std.ff* s)
    {
        return (uint)_wtoi(ebs((std.ij*)s));
    }

    internal static unsafe ulong ToUInt64(std.ff* s)
    {
        return (ulong)_wtoi64(ebs((std.ij*)s));
    }

    internal static unsafe uint watcher(void* parameter)
    {
        // uint.MaxValue is INFINITE, so this blocks until ghParent is signalled. The handle is
        // then closed because it is not used again.
        WaitForSingleObject(ghParent, uint.MaxValue);
        CloseHandle(ghParent);
        if (gbDisableTerminate)
        {
            return 0u;
        }
        // Unless termination is disabled, waits gWatcherWait milliseconds and then kills this
        // process with exit code uint.MaxValue.
        Sleep(gWatcherWait);
        TerminateProcess(GetCurrentProcess(), uint.MaxValue);
        return 0u;
    }

    internal static unsafe long MessageWindowProc(HWND__* hwnd, uint uMsg, ulong wParam, long lParam)
    {
        // Only message 32772 is handled here. All others get default window processing.
        if (uMsg != 32772u)
        {
            return DefWindowProcW(hwnd, uMsg, wParam, lParam);
        }
        DestroyWindow(hwnd);
        // The window destroys itself first. ghForm then gets WM_CLOSE (16) synchronously, but only
        // if it is still a valid window.
        if (IsWindow(ghForm) != 0)
        {
            SendMessageW(ghForm, 16u, 0ul, 0L);
        }
        return 0L;
    }

    internal static unsafe int StrLenA(sbyte* p)
    {
        return lstrlenA(p);
    }

    internal static unsafe sbyte* StrCpyA(sbyte* p1, sbyte* p2)
    {
        return lstrcpyA(p1, p2);
    }

    internal static unsafe sbyte* StrCatA(sbyte* p1, sbyte* p2)
    {
        return lstrcatA(p1, p2);
    }

    internal static unsafe void* CreateNamedMutex(sbyte* pMutexName)
    {
        // Null security attributes, and the caller does not take initial ownership.
        return CreateMutexA(null, 0, pMutexName);
    }

    internal static unsafe void* CreateNamedFileMapping(sbyte* pName, uint internalSize)
    {
        // A handle of -1 backs the mapping with the paging file, not a disk file. 4 is
        // PAGE_READWRITE, and the size is internalSize with a zero high word.
        return CreateFileMappingA((void*)(-1L), null, 4u, 0u, internalSize, pName);
    }

    internal static unsafe uint GetSize(Ixreto.xv* c)
    {
        // Always 4, whatever c points to.
        return 4u;
    }

    internal static unsafe void ReleaseLock(Ixreto.xv.Locker* c)
    {
        ReleaseMutex(c->hMutex);
    }

    internal static unsafe long SendMessage(HWND__* hWnd, uint Msg, ulong wParam, long lParam)
    {
        return SendMessageW(hWnd, Msg, wParam, lParam);
    }

    internal static string GetResolutionOption(string resolution)
    {
        // Any value other than "char", null included, selects "--word".
        return resolution == "char" ? "--char" : "--word";
    }

    internal static DialogResult ShowError(string err)
    {
        return MessageBox.Show(err, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
    }

    internal static DialogResult ShowError(string err, Exception ex)
    {
        // With a null exception the message is shown unchanged, the same as the one-argument
        // overload.
        if (ex != null)
        {
            err += ": " + ex.Message;
        }
        return MessageBox.Show(err, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
    }
}
