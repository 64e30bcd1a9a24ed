/*
 * Wraps native diagnostic routines from Module1 for a host application. DiagGlue guards a shared
 * kill flag, boot-progress queries and caller-supplied integers with Win32 semaphores: each access
 * waits up to 10 seconds, reads or writes, then releases, and on timeout returns a neutral value.
 * StandardAsyncOutput runs an external program, gathers its redirected standard output through an
 * event handler, and keeps text only from a marker line onward. Its state is static, so the
 * constructor must run before Run, and getOutput reads what Run collected.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Management;
using System.Threading;
using System.Runtime.InteropServices;
using System.Xml.Schema;
using System.Linq.Expressions;

using Microsoft.Win32.SafeHandles;

using System.Diagnostics.CodeAnalysis;

[SuppressMessage("Microsoft.MSInternal", "CA903:InternalNamespaceShouldNotContainPublicTypes")]
public class DiagGlue : IDisposable
{
    public bool bAltmediafpga = false;
    public bool bAltcodecfpga = false;

    public bool gTestlistdone = false;
    public unsafe std.dq* pTestlist;
    public Int32 gListSize = 0;

    public unsafe void* ghKillSemaphore;
    public unsafe void* ghResultSemaphore;
    public testmode eTestmode;
    public int gCurrPromptChan = 0;
    public unsafe PubData* pPubData;

    // each instance holds its own kill and result semaphores, one holder at a time
    public unsafe DiagGlue()
    {
        // Initial and maximum count are both 1, so each semaphore acts as a mutex that a single
        // caller can hold at a time.
        this.ghKillSemaphore = Module1.CreateSemaphoreW(null, 1, 1, null);
        this.ghResultSemaphore = Module1.CreateSemaphoreW(null, 1, 1, null);
    }

    // closes the semaphore handles when the object is disposed
    unsafe void CloseSemaphores()
    {
        Module1.CloseHandle(ghKillSemaphore);
        this.ghKillSemaphore = null;

        // The log and prompt semaphores are Module1 globals, not per-instance fields, so disposing
        // any one instance closes them for every other user as well.
        Module1.CloseHandle(Module1.ghLogSemaphore);
        Module1.ghLogSemaphore = null;

        Module1.CloseHandle(ghResultSemaphore);
        this.ghResultSemaphore = null;

        Module1.CloseHandle(Module1.gPromptSemaphore);
        Module1.gPromptSemaphore = null;
    }

    public unsafe void SendHandle(Int32 parenthand)
    {
        Module1.gParentHandle = parenthand;
    }

    public unsafe Int32 GetBootProgress(Int32 chan)
    {
        // A wait of 10000 ms bounds the blocking; on timeout the method returns 0, so callers
        // cannot tell a timeout from a real progress value of 0.
        uint dw = Module1.WaitForSingleObject(this.ghResultSemaphore, 10000);
        if (dw == (uint)Module1.ewait.WAIT_OBJECT_0)
        {
            int ret = Module1.GetDetailBootProgress((uint)chan);
            if (Module1.ReleaseSemaphore(this.ghResultSemaphore, 1, null) == 0)
            {
                Debug.Print("Release error on Getting Semaphore: ResultSemaphore\n");
            }
            return ret;
        }
        else
        {
            Debug.Print("%d: Thread wait timed out Getting ghResultSemaphore Semaphore\n");
            return 0;
        }
    }

    public unsafe bool InitThreads()
    {
        // The return value of SemSetKill is ignored, so this returns true even if the kill flag
        // could not be cleared within the wait.
        this.SemSetKill(false);

        this.pTestlist = null;
        this.gTestlistdone = false;
        return true;
    }

    public unsafe bool KillThreads()
    {
        this.SemSetKill(true);
        this.pTestlist = null;
        this.gTestlistdone = false;
        return true;
    }

    public unsafe bool SemGetKill()
    {
        uint dw = Module1.WaitForSingleObject(this.ghKillSemaphore, 10000);
        if (dw == (uint)Module1.ewait.WAIT_OBJECT_0)
        {
            // The flag is copied while the semaphore is held so the value returned is consistent
            // even if another thread sets it right after release.
            bool killed = Module1.gKill;
            if (Module1.ReleaseSemaphore(this.ghKillSemaphore, 1, null) == 0)
            {
                Debug.Print("ReleaseSemaphore error on Getting Semaphore:\n");
            }
            return killed;
        }
        else
        {
            Debug.Print("%d: Thread wait timed out Getting Semaphore\n");
            // A timed-out wait reads as not killed.
            return false;
        }
    }

    public Int32 GetListSize()
    {
        return this.gListSize;
    }

    public Int32 GetPlatformID()
    {
        return (Int32)Module1.GetPlatformIDExt();
    }

    public unsafe void reportInfoGUI(string message)
    {
        // The string is copied to unmanaged ANSI memory and freed right after the call, so
        // reportInfoLogMain must not keep the pointer.
        sbyte* text = (sbyte*)Marshal.StringToHGlobalAnsi(message).ToPointer();
        Module1.reportInfoLogMain(text);
        Marshal.FreeHGlobal((IntPtr)text);
    }

    public unsafe Int32 GetSharedData(int* item)
    {
        // gPubDataSemaphore is a Module1 global shared by all instances, unlike the per-instance
        // kill and result semaphores; item must point to memory that stays valid for the call.
        uint result = Module1.WaitForSingleObject(Module1.gPubDataSemaphore, 10000);
        if (result == (uint)Module1.ewait.WAIT_OBJECT_0)
        {
            Int32 value = (*item);
            if (Module1.ReleaseSemaphore(Module1.gPubDataSemaphore, 1, null) == 0)
            {
                Debug.Print("Could not release semaphore error in SetSharedData()\n");
            }
            return value;
        }
        else
        {
            Debug.Print("%d: Thread wait timed out Getting Semaphore in SetSharedData()\n");
            // A timeout yields 0, which matches a stored value of 0.
            return 0;
        }
    }


    public unsafe bool SetSharedData(Int32* item, Int32 value)
    {
        uint dw = Module1.WaitForSingleObject(Module1.gPubDataSemaphore, 10000);
        if (dw == (uint)Module1.ewait.WAIT_OBJECT_0)
        {
            (*item) = value;
            if (Module1.ReleaseSemaphore(Module1.gPubDataSemaphore, 1, null) == 0)
            {
                Debug.Print("Could not release semaphore error in SetSharedData()\n");
            }
            return true;
        }
        else
        {
            Debug.Print("%d: Thread wait timed out Getting Semaphore in SetSharedData()\n");
            return false;
        }
    }

    /// <summary>
    /// Both InitThreads and KillThreads go through this method; it returns false only when the
    /// 10-second wait times out, leaving gKill unchanged.
    /// </summary>
    public unsafe bool SemSetKill(bool value)
    {
        uint dw = Module1.WaitForSingleObject(ghKillSemaphore, 10000);
        if (dw == (uint)Module1.ewait.WAIT_OBJECT_0)
        {
            Module1.gKill = value;
            if (Module1.ReleaseSemaphore(ghKillSemaphore, 1, null) == 0)
            {
                Debug.Print("ReleaseSemaphore error on Reading Semaphore\n");
            }
            return true;
        }
        else
        {
            Debug.Print("Thread wait timed out Reading Semphore\n");
            return false;
        }
    }

    public status rescanHW()
    {
        // Always reports PASSED without touching hardware.
        return status.PASSED;
    }

    public string[] GetBoardInfo(ref bool result, Int32 listsize)
    {
        return Module1.ReadInfoEEprom_t(ref result, listsize);
    }

    public bool SetBoardInfo(string[] Info, Int32 listsize)
    {
        return Module1.ProgramInfoEEprom_t(Info, listsize);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Semaphores are closed only on explicit disposal.
        if (disposing)
        {
            this.CloseSemaphores();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

public class GenThread
{
    public static bool ThreadLive = false;
    public static int Threadcall = 0;
}

class StandardAsyncOutput
{
    static int lineCount = 0;
    static StringBuilder output = null;
    private static bool resultFound;
    private static string cmdargs = null;
    private static string executable = null;

    /// <summary>
    /// Stores into static fields, so a second instance overwrites the command and resets the marker
    /// flag for all users of Run.
    /// </summary>
    public StandardAsyncOutput(string cmd, string args)
    {
        executable = cmd;
        cmdargs = args;
        resultFound = false;
    }

    public static void Run()
    {
        Process p;
        p = new Process();
        p.StartInfo.FileName = executable;
        p.StartInfo.UseShellExecute = false;
        p.StartInfo.RedirectStandardOutput = true;
        p.StartInfo.RedirectStandardError = false;
        p.EnableRaisingEvents = true;
        p.StartInfo.Arguments = cmdargs;
        p.StartInfo.CreateNoWindow = true;
        // The handler is attached and the buffer created before Start so that no early output line
        // is missed.
        p.OutputDataReceived += new DataReceivedEventHandler(OutputHandler);
        output = new StringBuilder();
        p.Start();
        try
        {
            p.BeginOutputReadLine();
            p.WaitForExit();
        }
        catch (Exception e)
        {
            // Any exception from reading or waiting is discarded; the output gathered so far is
            // still printed below.
            e.ToString();
        }
        Console.WriteLine(output);
        p.WaitForExit();
        p.Close();

        Console.WriteLine("\n\nPress any key to exit");
        // Blocks until a line is entered on the console before returning.
        Console.ReadLine();
    }

    public static string getOutput()
    {
        // Valid only after Run has created the buffer; before that output is null.
        return output.ToString();
    }

    private static void OutputHandler(Object sendingProcess, DataReceivedEventArgs e)
    {
        if (!String.IsNullOrEmpty(e.Data))
        {
            lineCount++;
            if (e.Data.Contains("<cmdResult>"))
                resultFound = true;
            if (resultFound)
                output.Append( (e.Data));
            output.Append("\n");
        }
    }
}
