/*
 * Module1 holds native-level helpers and the routines that bring the module up and down with the
 * app domain. FindChar does a case-folded linear search of the 16-bit table at yz, and a few
 * accessors read or write fields at fixed byte offsets of native text objects. Initialize, Cleanup
 * and DomainUnloadHandler share the Interlocked counter zw: Initialize increments it, and
 * whichever path decrements it to zero calls @bna after running the app exit callbacks. Failure
 * messages are kept as the target of a GCHandle whose value sits in the first four bytes of a
 * LanguageSupport object. ConstructLanguageSupport must create that handle before SetHandleTarget
 * or GetHandleTarget is used, and DestructLanguageSupport frees it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Diagnostics;

internal partial class Module1
{
    /// <summary>
    /// Lowercase input is shifted to uppercase (97 'a' becomes 65 'A', so 'b' 98 becomes 'B' 66),
    /// and then the first uBase entries at yz are scanned. If entry 1 is 'B', the result is 1. With
    /// no match, the result is 4294967295 (uint.MaxValue).
    /// </summary>
    internal unsafe static uint FindChar([MarshalAs(UnmanagedType.U2)] char tzChar, uint uBase)
    {
        uint tzReturnValue;
        int index;
        char tzlookup;
        unchecked
        {
            if (global::Module1.@iswlower(checked((ushort)tzChar)) != 0)
            {
                index = checked(tzChar - 97 + 65);
            }
            else
            {
                index = tzChar;
            }
            tzlookup = (char)index;
            tzReturnValue = 4294967295u;
            for (uint i = default; i < uBase; i++)
            {
                // Entries are 16 bits wide, so entry i starts i * 2 bytes from yz.
                if (tzlookup == *(ushort*)((byte*)yz + (int)(i * 2u)))
                {
                    tzReturnValue = i;
                    break;
                }
            }
        }
        return tzReturnValue;
    }
    internal unsafe static char* ReadTextBuffer(global::COpcTextReader* C0)
    {
        char* tzReturnValue;
        // The first four bytes of the reader are read as an int and reinterpreted as the buffer
        // pointer.
        tzReturnValue = (char*)(*(int*)C0);
        return tzReturnValue;
    }
    internal unsafe static void SetIgnoreCase(global::COpcText* C0, [MarshalAs(UnmanagedType.U1)] bool @bIgnoreCase)
    {
        *(bool*)((byte*)C0 + 26) = @bIgnoreCase;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CanCallCExit()
    {
        bool tzReturnValue;
        // True when the dllmain reason is uint.MaxValue, when the vcclrit reason is anything other
        // than uint.MaxValue, or when the dllmain reason is neither 0 nor 1.
        tzReturnValue = __native_dllmain_reason == uint.MaxValue || __native_vcclrit_reason != uint.MaxValue || (__native_dllmain_reason != 1u && __native_dllmain_reason != 0u);
        return tzReturnValue;
    }
    internal unsafe static int CrtAtExitFilter(void* vcookie)
    {
        int tzReturnValue;
        GC.KeepAlive(int.MaxValue);
        // Always returns 0; the KeepAlive call does not affect the result.
        tzReturnValue = default;
        return tzReturnValue;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CanCallExitCallbacks()
    {
        bool tzReturnValue;
        tzReturnValue = (bmg() && !zt) || (bmh() && !zv && __native_startup_state == __enative_startup_state.__uninitialized);
        return tzReturnValue;
    }
    internal static void ResetUnloadRegistered()
    {
        // With zl at 0, DomainUnloadHandler skips all of its work.
        @zl = 0;
    }
    internal static void ResetUnloadHandled()
    {
        // Clearing zb lets the next DomainUnloadHandler call win the Interlocked.Exchange again.
        @zb = 0;
    }
    internal static void ResetFlag()
    {
        @zg = false;
    }
    internal static void ResetFirstState()
    {
        @zo = default(global::b.Progress.State);
    }
    internal static void ResetSecondState()
    {
        @zj = default(global::b.Progress.State);
    }
    internal static void ResetThirdState()
    {
        @zr = default(global::b.Progress.State);
    }
    internal static void ResetFourthState()
    {
        @ze = default(global::b.Progress.State);
    }
    internal unsafe static void LoadDefaultDomain(global::b.LanguageSupport* C0)
    {
        // The message is stored in the handle before @bmj runs, so a failure can be reported with
        // GetHandleTarget.
        global::Module1.SetHandleTarget((dw*)C0, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        global::Module1.@bmj();
    }
    [DebuggerStepThrough]
    internal unsafe static void RegisterUnloadEvents(global::b.LanguageSupport* C0)
    {
        global::Module1.SetHandleTarget((dw*)C0, "The C++ module failed to load during registration for the unload events.\n");
        // Subscribes DomainUnloadHandler through @boe, so the unload path shares zw with Cleanup.
        global::Module1.@boe(new global::System.EventHandler(global::Module1.DomainUnloadHandler));
    }
    internal static void RunAppExitCallbacks()
    {
        _app_exit_callback();
    }
    internal unsafe static int ExitCallbackFilter(void* vcookie)
    {
        int tzReturnValue;
        // Runs _exit_callback and clears zt. If zz is set, it also calls _cexit, resets the
        // startup state and clears zz. zv is cleared in every case, and 0 is returned.
        _exit_callback();
        zt = false;
        if (zz)
        {
            global::Module1.@_cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            zz = false;
        }
        zv = false;
        tzReturnValue = default;
        return tzReturnValue;
    }
    [ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
    [PrePrepareMethod]
    internal static void DomainUnloadHandler(object source, EventArgs arguments)
    {
        bool tzlocal;
        // Needs zl nonzero. The Exchange returns 0 only to the first caller after zb was cleared;
        // later calls see 1 and do nothing.
        if (!(zl == 0) && global::System.Threading.Interlocked.Exchange(ref zb, 1) == 0)
        {
            // The counter is decremented before the callbacks run, and only the caller that brings
            // it to zero calls @bna.
            tzlocal = global::System.Threading.Interlocked.Decrement(ref zw) == 0;
            _app_exit_callback();
            if (tzlocal)
            {
                global::Module1.@bna();
            }
        }
    }
    [DebuggerStepThrough]
    [ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
    internal unsafe static void Cleanup(global::b.LanguageSupport* C0, global::System.Exception @innerException)
    {
        // Any exception from the exit callbacks or @bna is passed, together with innerException,
        // to @bod instead of being thrown.
        try
        {
            bool tzlocal = global::System.Threading.Interlocked.Decrement(ref zw) == 0;
            global::Module1.RunAppExitCallbacks();
            if (tzlocal)
            {
                global::Module1.@bna();
            }
        }
        catch (global::System.Exception ex)
        {
            global::Module1.@bod(@innerException, ex);
        }
        catch
        {
            global::Module1.@bod(@innerException, null);
        }
    }
    [DebuggerStepThrough]
    [ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
    internal unsafe static void Initialize(global::b.LanguageSupport* C0)
    {
        bool tzlocal = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            global::Module1.SetHandleTarget((dw*)C0, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The increment and the flag are set in an empty try's finally block, so they happen
            // together. The flag tells the catch blocks whether zw was raised and Cleanup must
            // undo it.
            try
            {
            }
            finally
            {
                global::System.Threading.Interlocked.Increment(ref zw);
                tzlocal = true;
            }
            global::Module1.@bmx(C0);
        }
        catch (global::System.Exception ex)
        {
            if (tzlocal)
            {
                global::Module1.Cleanup(C0, ex);
            }
            // After any cleanup, @bob gets the last message stored in the handle along with the
            // exception, or null for a non-Exception throw.
            global::Module1.@bob(global::Module1.GetHandleTarget((dw*)C0), ex);
        }
        catch
        {
            if (tzlocal)
            {
                global::Module1.Cleanup(C0, null);
            }
            global::Module1.@bob(global::Module1.GetHandleTarget((dw*)C0), (global::System.Exception)null);
        }
    }
    internal unsafe static global::b.LanguageSupport* ConstructLanguageSupport(global::b.LanguageSupport* C0)
    {
        global::Module1.AllocHandle((dw*)C0);
        return C0;
    }
    internal unsafe static void DestructLanguageSupport(global::b.LanguageSupport* C0)
    {
        global::Module1.FreeHandle((dw*)C0);
    }
    [DebuggerStepThrough]
    internal unsafe static dw* AllocHandle(dw* C0)
    {
        // Allocates a handle with a null target and stores its value as a 32-bit int in the first
        // four bytes. FreeHandle, SetHandleTarget and GetHandleTarget read it back from there.
        IntPtr handle = (IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc((object)null);
        *(int*)C0 = (int)handle.ToPointer();
        return C0;
    }
    [DebuggerStepThrough]
    internal unsafe static void FreeHandle(dw* C0)
    {
        IntPtr handlePtr = new IntPtr(*(int*)C0);
        global::System.Runtime.InteropServices.GCHandle handle = (global::System.Runtime.InteropServices.GCHandle)handlePtr;
        // After Free, the slot is zeroed so the stored value no longer names the released handle.
        handle.Free();
        *(int*)C0 = 0;
    }
    [DebuggerStepThrough]
    internal unsafe static dw* SetHandleTarget(dw* C0, string @value)
    {
        IntPtr handlePtr = new IntPtr(*(int*)C0);
        global::System.Runtime.InteropServices.GCHandle handle = (global::System.Runtime.InteropServices.GCHandle)handlePtr;
        handle.Target = (object)@value;
        return C0;
    }
    internal unsafe static string GetHandleTarget(dw* C0)
    {
        IntPtr handlePtr = new IntPtr(*(int*)C0);
        global::System.Runtime.InteropServices.GCHandle handle = (global::System.Runtime.InteropServices.GCHandle)handlePtr;
        // The target is cast to string; a handle whose target is still null returns null.
        return (string)handle.Target;
    }
    internal unsafe static void RegisterAppDomainDestructor()
    {
        global::Module1.@_atexit_m_appdomain((delegate*<void>)(&Module1.@bno));
    }
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetInitAtExitState()
    {
        bool tzReturnValue;
        // @bnl is called only when @bnm reports false; @bnm is then asked again for the result.
        if (!global::Module1.@bnm())
        {
            global::Module1.@bnl();
        }
        tzReturnValue = global::Module1.@bnm();
        return tzReturnValue;
    }
    [DebuggerStepThrough]
    internal unsafe static int @_initatexit_m()
    {
        bool tzlocal = true;
        int tzReturnValue = 0;
        if (Module1.GetInitAtExitState() == tzlocal)
        {
            // Allocates 128 bytes for 32 entries of 4 bytes each; aah and aag both start at the
            // buffer's beginning. The result is 1 only when this allocation happens, otherwise 0.
            IntPtr memory = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            aah = (delegate*<void>*)memory.ToPointer();
            aag = aah;
            aaf = 32u;
            tzReturnValue = 1;
        }
        return tzReturnValue;
    }
    [DebuggerStepThrough]
    internal unsafe static int @_initatexit_app_domain()
    {
        bool tzlocal = true;
        int tzReturnValue;
        // Same allocation as _initatexit_m, but the result is 1 even when GetInitAtExitState is
        // false and nothing is allocated.
        if (Module1.GetInitAtExitState() == tzlocal)
        {
            IntPtr memory = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)memory.ToPointer();
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        tzReturnValue = 1;
        return tzReturnValue;
    }
    [DebuggerStepThrough]
    internal unsafe static ValueType HandleToValue(global::b.ea* C0)
    {
        // A zero slot yields null; otherwise the value is turned back into a GCHandle and returned
        // boxed.
        uint handleValue = (uint)(*(int*)C0);
        if (handleValue != 0u)
        {
            IntPtr handlePtr = new IntPtr(handleValue);
            return (ValueType)global::System.Runtime.InteropServices.GCHandle.FromIntPtr(handlePtr);
        }
        return null;
    }
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(global::b.ThisModule).Module.ModuleHandle;
    }
    [DebuggerStepThrough]
    internal unsafe static delegate*<void*> ResolveMethodToken(delegate*<void*> @methodToken)
    {
        delegate*<void*> tzReturnValue;
        // The pointer's numeric value is treated as a method metadata token in this module,
        // resolved, and returned as that method's function pointer.
        RuntimeMethodHandle methodHandle = global::Module1.GetThisModuleHandle().ResolveMethodHandle((int)(void*)@methodToken);
        IntPtr functionPointer = methodHandle.GetFunctionPointer();
        tzReturnValue = (delegate*<void*>)functionPointer.ToPointer();
        return tzReturnValue;
    }
}
