/*
 * Editor and runtime entry points for an extension object whose host passes raw pointers to its
 * own structures, plus the mixed-mode module's startup and shutdown bookkeeping. Managed objects
 * (the setup form, the PFO world, a path-finding thread, the load-failure message) are reached
 * from native memory by storing a GCHandle as a 32-bit value in a small block. Alloc*Handle stores
 * an empty handle, Set* attaches a target, Get* reads it back, and Free* releases it and zeroes
 * the slot. The editor keeps its setup block at edPtr+20, and the runtime keeps the world at
 * rdPtr+360 and the worker thread at rdPtr+364. Initialize, Cleanup, DomainUnload and ExitCallback
 * share defaultDomainCount and the state fields below to run start-up and tear-down once per
 * domain.
 */
#pragma warning disable 1591

namespace APF
{
	using System;
	using WF = System.Windows.Forms;
	using System.Configuration.Assemblies;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Drawing;
	using System.Runtime;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;
	using System.Runtime.ConstrainedExecution;
	using System.Security;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.Security.Permissions;
	using System.Security.Policy;
	using System.Threading;


	internal unsafe partial class Module1
	{
		/// <summary>
		/// Set to 1 by Interlocked.Exchange in DomainUnload, so only the first unload notification
		/// runs the exit callbacks; ResetUninitializeStarted puts it back to 0.
		/// </summary>
		[FixedAddressValueType]
		internal static int uninitializeStarted;
		/// <summary>
		/// Returned to NotLoaded by ResetVtablesState; the other Progress.State fields below follow
		/// the same pattern with their own Reset method.
		/// </summary>
		[FixedAddressValueType]
		internal static Progress.State vtablesState;
		[FixedAddressValueType]
		internal static bool defaultDomainFlag;
		[FixedAddressValueType]
		internal static Progress.State nativeState;
		/// <summary>
		/// DomainUnload does nothing while this is 0; ResetAppDomainInitialized clears it.
		/// </summary>
		[FixedAddressValueType]
		internal static int appDomainInitialized;
		[FixedAddressValueType]
		internal static Progress.State perAppDomainState;
		[FixedAddressValueType]
		internal static Progress.State perProcessState;
		/// <summary>
		/// Set to 32 by _initatexit_app_domain, the slot count recorded for the 128-byte block it
		/// allocates at the same time.
		/// </summary>
		[FixedAddressValueType]
		internal static uint __exit_list_size_app_domain;
		/// <summary>
		/// A cookie slot of the kind GetHandleValue reads; a zero value there yields null rather
		/// than a handle.
		/// </summary>
		[FixedAddressValueType]
		internal static CookieHandle appDomainCookie;
		/// <summary>
		/// Start of the per-domain exit list; when it equals __onexitend_app_domain, the list is
		/// empty.
		/// </summary>
		[FixedAddressValueType]
		internal static delegate*<void>* __onexitbegin_app_domain;
		[FixedAddressValueType]
		internal static delegate*<void>* __onexitend_app_domain;

		/// <summary>
		/// C runtime exception helpers bound by entry point; the void pointers are passed through
		/// unchanged.
		/// </summary>
		[DllImport("msvcr80.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl, EntryPoint="__CxxQueryExceptionSize")]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern int __CxxQueryExceptionSize();

		[DllImport("msvcr80.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl, EntryPoint="__CxxDetectRethrow")]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern int __CxxDetectRethrow(void * p0);

		[DllImport("msvcr80.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl, EntryPoint="__CxxUnregisterExceptionObject")]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern void __CxxUnregisterExceptionObject(void * p0, int p1);

		[DllImport("msvcr80.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl, EntryPoint="__CxxExceptionFilter")]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern int __CxxExceptionFilter(void * p0, void * p1, int p2, void * p3);

		[DllImport("msvcr80.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl, EntryPoint="__CxxRegisterExceptionObject")]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern int __CxxRegisterExceptionObject(void * p0, void * p1);

		/// <summary>
		/// ThisCall passes the cSurface pointer as the implicit object; the returned buffer pointer
		/// is what SurfaceUnlockBuffer takes back as its second argument.
		/// </summary>
		[DllImport("cncs232.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall, EntryPoint="?LockBuffer@cSurface@@QAEPAEXZ")]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern byte * SurfaceLockBuffer(cSurface * p0);

		[DllImport("cncs232.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall, EntryPoint="?UnlockBuffer@cSurface@@QAEXPAE@Z")]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern void SurfaceUnlockBuffer(cSurface * p0, byte * p1);

		/// <summary>
		/// Takes two int arguments after the surface pointer and returns the pixel as a 32-bit
		/// value.
		/// </summary>
		[DllImport("cncs232.dll", SetLastError=true, CallingConvention=CallingConvention.ThisCall, EntryPoint="?GetPixel@cSurface@@QBEKHH@Z")]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern uint SurfaceGetPixel(cSurface * p0, int p1, int p2);

		/// <summary>
		/// Has no DllImport, so it binds to native code inside this module rather than to an
		/// exported function.
		/// </summary>
		[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
		[SuppressUnmanagedCodeSecurity]
		public static extern void * _getFiberPtrId();

		/// <summary>
		/// C runtime routine that reports the given runtime error code and ends the process.
		/// </summary>
		[DllImport("msvcr80.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl, EntryPoint="_amsg_exit")]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern void _amsg_exit(int p0);

		[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
		[SuppressUnmanagedCodeSecurity]
		public static extern void __security_init_cookie();

		[DllImport("kernel32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall, EntryPoint="Sleep")]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern void Sleep(uint p0);

		/// <summary>
		/// Two overloads bind the same native entry point, one with an inner exception and one
		/// without.
		/// </summary>
		[DllImport("msvcm80.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl, EntryPoint="ThrowModuleLoadException")]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern void ThrowModuleLoadException(String p0, Exception p1);

		[DllImport("msvcm80.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl, EntryPoint="ThrowModuleLoadException")]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern void ThrowModuleLoadException(String p0);

		[DllImport("msvcm80.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl, EntryPoint="ModuleLoadHook")]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern void ModuleLoadHook();

		[DllImport("msvcm80.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl, EntryPoint="ThrowNestedModuleLoadException")]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern void ThrowNestedModuleLoadException(Exception p0, Exception p1);

		/// <summary>
		/// Initialize's path registers DomainUnload through this (see RegisterUnloadEvents).
		/// </summary>
		[DllImport("msvcm80.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl, EntryPoint="RegisterModuleUninitializer")]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern void RegisterModuleUninitializer(EventHandler p0);

		/// <summary>
		/// Runs C runtime termination without ending the process; ExitCallback calls it only for
		/// native state started from the static constructor.
		/// </summary>
		[DllImport("msvcr80.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl, EntryPoint="_cexit")]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern void _cexit();

		[DllImport("msvcr80.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl, EntryPoint="__FrameUnwindFilter")]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS * p0);

		internal static void GetObjInfos(mv * mV, tagEDATA_V1 * edPtr, sbyte * ObjName, sbyte * ObjAuthor, sbyte * ObjCopyright, sbyte * ObjComment, sbyte * ObjHttp)
		{
		}

		/// <summary>
		/// Returns a null pointer, so no help file name is reported.
		/// </summary>
		internal static sbyte * GetHelpFileName()
		{
			return default(sbyte *);
		}

		/// <summary>
		/// Shows the setup dialog, then always frees the setup block before returning: 0 when the
		/// user confirmed, -1 when not.
		/// </summary>
		internal static int CreateObject(mv * mV, LO * loPtr, tagEDATA_V1 * edPtr)
		{
			Boolean ok = ShowSetup(edPtr);
			// Read as uint so that any nonzero stored address, including one with the high bit
			// set, counts as present.
			uint setup = (uint)(*(int*)((IntPtr)edPtr + 20));
			if (setup != 0)
			{
				// Flag 1 also deletes the 4-byte block; the slot is zeroed next so edPtr never
				// holds a freed address.
				DestroySetupWrap((SetupWrap *)setup, 1);
				*(int*)((IntPtr)edPtr + 20) = 0;
			}
			if (ok)
			{
				return 0;
			}
			return -1;
		}
		/// <summary>
		/// Allocates a 4-byte block, just room for one 32-bit handle value, ties a new SetupForm to
		/// it and records the block at edPtr+20 before showing it, so the caller can free it
		/// afterwards.
		/// </summary>
		internal static Boolean ShowSetup(tagEDATA_V1 * edPtr)
		{
			SetupWrap * p1 = (SetupWrap *)@new(4);
			AllocSetupHandle((SetupHandle *)p1);
			SetSetup((SetupHandle *)p1, new SetupForm());
			*(int*)((IntPtr)edPtr + 20) = (int)p1;
			// ShowDialog is modal and blocks until the form closes, so okClicked is read only
			// after the user's final choice.
			GetSetup((SetupHandle *)p1).mForm.ShowDialog();
			return GetSetup((SetupHandle *)p1).okClicked;
		}
		/// <summary>
		/// Bit 0 of i selects whether the block itself is deleted after the handle is freed; e is
		/// returned in either case.
		/// </summary>
		internal static void * DestroySetupWrap(SetupWrap * e, uint i)
		{
			FreeSetupHandle((SetupHandle *)e);
			if ((i & 1U) != 0)
			{
				delete((void *)e);
			}
			return (void *)e;
		}

		/// <summary>
		/// Same sequence as CreateObject, but reports 1 when the user confirmed and 0 otherwise.
		/// </summary>
		internal static int EditObject(mv * mV, OI * oiPtr, LO * loPtr, tagEDATA_V1 * edPtr)
		{
			Boolean ok = ShowSetup(edPtr);
			uint setup = (uint)(*(int*)((IntPtr)edPtr + 20));
			if (setup != 0)
			{
				DestroySetupWrap((SetupWrap *)setup, 1);
				*(int*)((IntPtr)edPtr + 20) = 0;
			}
			if (ok)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Empty callback: edPtr and loPtr are left untouched, as in the other void editor
		/// callbacks below.
		/// </summary>
		internal static void PutObject(mv * mV, LO * loPtr, tagEDATA_V1 * edPtr, ushort cpt)
		{
		}

		internal static void RemoveObject(mv * mV, LO * loPtr, tagEDATA_V1 * edPtr, ushort cpt)
		{
		}

		internal static void DuplicateObject(mv * mV, OI * oiPtr, tagEDATA_V1 * edPtr)
		{
		}

		internal static void GetObjectRect(mv * mV, tagRECT * rc, LO * loPtr, tagEDATA_V1 * edPtr)
		{
		}

		/// <summary>
		/// Reports 0 for every dx, dy.
		/// </summary>
		internal static int IsTransparent(mv * mV, LO * loPtr, tagEDATA_V1 * edPtr, int dx, int dy)
		{
			return 0;
		}

		internal static void PrepareToWriteObject(mv * mV, tagEDATA_V1 * edPtr, OI * adoi)
		{
		}

		internal static int GetFilters(mv * mV, tagEDATA_V1 * edPtr, uint dwFlags, void * pReserved)
		{
			return 0;
		}

		internal static int UsesFile(mv * mV, sbyte * fileName)
		{
			return 0;
		}

		internal static void CreateFromFile(mv * mV, sbyte * fileName, tagEDATA_V1 * edPtr)
		{
		}

		/// <summary>
		/// Returns 1 without reading edPtr or bMasterItem.
		/// </summary>
		internal static int GetProperties(mv * mV, tagEDATA_V1 * edPtr, int bMasterItem)
		{
			return 1;
		}

		internal static void ReleaseProperties(mv * mV, tagEDATA_V1 * edPtr, int bMasterItem)
		{
		}

		internal static int GetPropCreateParam(mv * mV, tagEDATA_V1 * edPtr, uint nPropID)
		{
			return 0;
		}

		internal static void ReleasePropCreateParam(mv * mV, tagEDATA_V1 * edPtr, uint nPropID, int lParam)
		{
		}

		/// <summary>
		/// Every property id yields a null pointer.
		/// </summary>
		internal static void * GetPropValue(mv * mV, tagEDATA_V1 * edPtr, uint nPropID)
		{
			return default(void *);
		}

		internal static int GetPropCheck(mv * mV, tagEDATA_V1 * edPtr, uint nPropID)
		{
			return 0;
		}

		internal static void SetPropValue(mv * mV, tagEDATA_V1 * edPtr, uint nPropID, void * lParam)
		{
		}

		internal static void SetPropCheck(mv * mV, tagEDATA_V1 * edPtr, uint nPropID, int nCheck)
		{
		}

		internal static int EditProp(mv * mV, tagEDATA_V1 * edPtr, uint nPropID)
		{
			return 0;
		}

		/// <summary>
		/// Reports every property id as enabled.
		/// </summary>
		internal static int IsPropEnabled(mv * mV, tagEDATA_V1 * edPtr, uint nPropID)
		{
			return 1;
		}

		internal static uint GetTextCaps(mv * mV, tagEDATA_V1 * edPtr)
		{
			return 0;
		}

		internal static int GetTextFont(mv * mV, tagEDATA_V1 * edPtr, tagLOGFONTA * plf, sbyte * pStyle, uint cbSize)
		{
			return 1;
		}

		internal static int SetTextFont(mv * mV, tagEDATA_V1 * edPtr, tagLOGFONTA * plf, sbyte * pStyle)
		{
			return 1;
		}

		internal static uint GetTextClr(mv * mV, tagEDATA_V1 * edPtr)
		{
			return 0;
		}

		internal static void SetTextClr(mv * mV, tagEDATA_V1 * edPtr, uint color)
		{
		}

		internal static uint GetTextAlignment(mv * mV, tagEDATA_V1 * edPtr)
		{
			return 0;
		}

		internal static void SetTextAlignment(mv * mV, tagEDATA_V1 * edPtr, uint dwAlignFlags)
		{
		}

		/// <summary>
		/// The three menu getters return null menu handles.
		/// </summary>
		internal static HMENU__ * GetConditionMenu(mv * mV, OI * oiPtr, tagEDATA_V1 * edPtr)
		{
			return default(HMENU__ *);
		}

		internal static HMENU__ * GetActionMenu(mv * mV, OI * oiPtr, tagEDATA_V1 * edPtr)
		{
			return default(HMENU__ *);
		}

		internal static HMENU__ * GetExpressionMenu(mv * mV, OI * oiPtr, tagEDATA_V1 * edPtr)
		{
			return default(HMENU__ *);
		}

		internal static void GetConditionTitle(mv * mV, short code, short param, sbyte * strBuf, short maxLen)
		{
		}

		internal static void GetActionTitle(mv * mV, short code, short param, sbyte * strBuf, short maxLen)
		{
		}

		internal static void GetExpressionTitle(mv * mV, short code, sbyte * strBuf, short maxLen)
		{
		}

		/// <summary>
		/// Every menu id maps to -1, as in the action and expression versions below.
		/// </summary>
		internal static short GetConditionCodeFromMenu(mv * mV, short menuId)
		{
			return -1;
		}

		internal static short GetActionCodeFromMenu(mv * mV, short menuId)
		{
			return -1;
		}

		internal static short GetExpressionCodeFromMenu(mv * mV, short menuId)
		{
			return -1;
		}

		/// <summary>
		/// Null for every code, as in the action and expression versions below.
		/// </summary>
		internal static infosEventsV2 * GetConditionInfos(mv * mV, short code)
		{
			return default(infosEventsV2 *);
		}

		internal static infosEventsV2 * GetActionInfos(mv * mV, short code)
		{
			return default(infosEventsV2 *);
		}

		internal static infosEventsV2 * GetExpressionInfos(mv * mV, short code)
		{
			return default(infosEventsV2 *);
		}

		internal static void GetConditionString(mv * mV, short code, sbyte * strPtr, short maxLen)
		{
		}

		internal static void GetActionString(mv * mV, short code, sbyte * strPtr, short maxLen)
		{
		}

		internal static void GetExpressionString(mv * mV, short code, sbyte * strPtr, short maxLen)
		{
		}

		internal static void GetExpressionParam(mv * mV, short code, short param, sbyte * strBuf, short maxLen)
		{
		}

		internal static void InitParameter(mv * mV, short code, paramExt * pExt)
		{
		}

		internal static void EditParameter(mv * mV, short code, paramExt * pExt)
		{
		}

		internal static void GetParameterString(mv * mV, short code, paramExt * pExt, sbyte * pDest, short size)
		{
		}

		/// <summary>
		/// GCHandle.Alloc(null) makes a normal handle with no target yet; its value is written into
		/// the first 4 bytes of e. This must run before SetSetup or GetSetup on the same block.
		/// </summary>
		[DebuggerStepThrough]
		internal static SetupHandle * AllocSetupHandle(SetupHandle * e)
		{
			IntPtr p = (IntPtr)GCHandle.Alloc(null);
			*(int*)e = (int)p.ToPointer();
			return e;
		}

		/// <summary>
		/// The GCHandle rebuilt from the stored value refers to the same underlying handle, so
		/// setting Target here changes what later GetSetup calls see.
		/// </summary>
		[DebuggerStepThrough]
		internal static SetupHandle * SetSetup(SetupHandle * e, SetupForm t)
		{
			IntPtr p = (IntPtr)(*(int*)e);
			GCHandle h = GCHandle.FromIntPtr(p);
			h.Target = t;
			return e;
		}

		/// <summary>
		/// Returns null if no target was set; a target of another type makes the cast throw.
		/// </summary>
		internal static SetupForm GetSetup(SetupHandle * e)
		{
			IntPtr p = (IntPtr)(*(int*)e);
			GCHandle h = GCHandle.FromIntPtr(p);
			return (SetupForm)h.Target;
		}

		/// <summary>
		/// After Free the slot is zeroed, so a later Get* call on it makes GCHandle.FromIntPtr
		/// throw instead of reaching a released handle.
		/// </summary>
		[DebuggerStepThrough]
		internal static void FreeSetupHandle(SetupHandle * e)
		{
			IntPtr p = (IntPtr)(*(int*)e);
			GCHandle h = GCHandle.FromIntPtr(p);
			h.Free();
			*(int*)e = (int)0;
		}

		/// <summary>
		/// Condition: 1 when the world at rdPtr+360 reports its last save as successful, else 0;
		/// param1 and param2 are ignored.
		/// </summary>
		internal static int WorldSaveOK(tagRDATA * rdPtr, int param1, int param2)
		{
			return GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).LastSaveOK ? 1 : 0;
		}

		internal static int WorldLoadOK(tagRDATA * rdPtr, int param1, int param2)
		{
			return GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).LastLoadOK ? 1 : 0;
		}

		/// <summary>
		/// Returns 1 when bit value 2 of the short at rdPtr+124 is set (e.g. 0x0006 &amp; 2 = 2),
		/// or when a thread is recorded at rdPtr+364 and is no longer alive; returns 0 otherwise,
		/// including when no thread was ever started.
		/// </summary>
		internal static int UnitSeparateThreadPathFindDone(tagRDATA * rdPtr, int param1, int param2)
		{
			if ((*(short*)((IntPtr)rdPtr + 124) & 2) != 0)
			{
				return 1;
			}
			uint thread = (uint)(*(int*)((IntPtr)rdPtr + 364));
			if (thread != 0 && !GetThread((ThreadHandle *)thread).IsAlive)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// First joins any previous worker, so the caller blocks until it ends, then frees its
		/// block and zeroes the slot. The unit key is param1 truncated to ushort (65537 becomes 1);
		/// an unknown key returns 0 with no thread recorded.
		/// </summary>
		internal static int UnitSeparateThreadPathFind(tagRDATA * rdPtr, int param1, int param2)
		{
			ThreadWrap * p2 = (ThreadWrap *)(*(int*)((IntPtr)rdPtr + 364));
			if (p2 != null)
			{
				GetThread((ThreadHandle *)p2).Join();
				DestroyThreadWrap(p2, 1);
				*(int*)((IntPtr)rdPtr + 364) = 0;
			}
			PFO world = GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360));
			if (!world.Units.ContainsKey((ushort)param1))
			{
				return 0;
			}
			// ThreadReady carries the unit and rdPtr into FindPath, which the new thread runs.
			Thread t = new Thread(new ThreadStart(new ThreadReady(null, (Unit)world.Units[(ushort)param1], rdPtr).FindPath));
			// The slot at rdPtr+364 is written before Start, so Done and DestroyRunObject can see
			// the thread from the moment it runs.
			ThreadWrap * p1 = (ThreadWrap *)@new(4);
			SetThread(AllocThreadHandle((ThreadHandle *)p1), t);
			*(int*)((IntPtr)rdPtr + 364) = (int)p1;
			t.Start();
			return 1;
		}

		/// <summary>
		/// Reads the handle exactly as GetWorld does.
		/// </summary>
		internal static PFO PeekWorld(WorldHandle * e)
		{
			IntPtr p = (IntPtr)(*(int*)e);
			GCHandle h = GCHandle.FromIntPtr(p);
			return (PFO)h.Target;
		}

		internal static PFO GetWorld(WorldHandle * e)
		{
			IntPtr p = (IntPtr)(*(int*)e);
			GCHandle h = GCHandle.FromIntPtr(p);
			return (PFO)h.Target;
		}

		[DebuggerStepThrough]
		internal static ThreadHandle * AllocThreadHandle(ThreadHandle * e)
		{
			IntPtr p = (IntPtr)GCHandle.Alloc(null);
			*(int*)e = (int)p.ToPointer();
			return e;
		}

		[DebuggerStepThrough]
		internal static void FreeThreadHandle(ThreadHandle * e)
		{
			IntPtr p = (IntPtr)(*(int*)e);
			GCHandle h = GCHandle.FromIntPtr(p);
			h.Free();
			*(int*)e = 0;
		}

		[DebuggerStepThrough]
		internal static ThreadHandle * SetThread(ThreadHandle * e, Thread t)
		{
			IntPtr p = (IntPtr)(*(int*)e);
			GCHandle h = GCHandle.FromIntPtr(p);
			h.Target = t;
			return e;
		}

		internal static Thread GetThread(ThreadHandle * e)
		{
			IntPtr p = (IntPtr)(*(int*)e);
			GCHandle h = GCHandle.FromIntPtr(p);
			return (Thread)h.Target;
		}

		/// <summary>
		/// 368 bytes covers the last 4-byte slot the code uses, rdPtr+364 through rdPtr+367.
		/// </summary>
		internal static ushort GetRunObjectDataSize(RunHeader * rhPtr, tagEDATA_V1 * edPtr)
		{
			return 368;
		}

		/// <summary>
		/// Builds the world block at rdPtr+360, then creates a profile, unit and 5 by 5 map, runs
		/// the unit's FindPath twice and removes all of them again, leaving the world without these
		/// entries.
		/// </summary>
		internal static short CreateRunObject(tagRDATA * rdPtr, tagEDATA_V1 * edPtr, tagCOB * cobPtr)
		{
			Wrap * worldWrap;
			Wrap * p1 = (Wrap *)@new(4);
			bool __leave = false;
			try
			{
				if (p1 != null)
				{
					worldWrap = ConstructWorldWrap(p1);
				}
				else
				{
					worldWrap = default(Wrap *);
				}
				// __leave is set only after construction succeeds, so the finally block deletes
				// the raw block only when ConstructWorldWrap threw.
				__leave = true;
			}
			finally
			{
				if (!__leave)
				{
					delete((void *)p1);
				}
			}
			*(int*)((IntPtr)rdPtr + 360) = (int)worldWrap;
			// This local is passed by ref to each constructor below.
			cPFO world = GetWorld((WorldHandle *)worldWrap);
			GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).Profiles.Add(0, new Profile(ref world, 0, "Profile0"));
			GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).Units.Add(0, new Unit(ref world, 0, 0, "Unit0"));
			Size mapSize = default(Size);
			mapSize.Width = 5;
			mapSize.Height = 5;
			GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).Maps.Add(0, new Map(ref world, 0, mapSize, "Map0", "Grass", 1f));
			((Profile)GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).Profiles[0]).LandAffinity(100, false, 1f, new Profile.AllowedDirs("11111111"), "Grass");
			((Unit)GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).Units[0]).Start = new PointMap(1, 1, 0);
			((Unit)GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).Units[0]).Destination = new PointMap(89, 80, 0);
			((Unit)GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).Units[0]).FindPath(null);
			((Unit)GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).Units[0]).FindPath(null);
			// Removal goes units, profiles, maps, then the "Grass" land type.
			GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).Units.Remove(0);
			GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).Profiles.Remove(0);
			GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).Maps.Remove(0);
			GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).LandTypes.Remove("Grass");
			return 0;
		}

		/// <summary>
		/// A live worker is aborted and joined before the world is cleared and freed, so it cannot
		/// run on a released world; fast is ignored.
		/// </summary>
		internal static short DestroyRunObject(tagRDATA * rdPtr, int fast)
		{
			uint thread = (uint)(*(int*)((IntPtr)rdPtr + 364));
			if (thread != 0)
			{
				if (GetThread((ThreadHandle *)thread).IsAlive)
				{
					GetThread((ThreadHandle *)*(int*)((IntPtr)rdPtr + 364)).Abort();
					GetThread((ThreadHandle *)*(int*)((IntPtr)rdPtr + 364)).Join();
				}
			}
			// A delegate built on the same world instance and method compares equal to the
			// subscribed one, so -= removes that subscription.
			AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).CurrentDomain_AssemblyResolveEventHandler);
			GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).Units.Clear();
			GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).Profiles.Clear();
			GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).Maps.Clear();
			GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).Transitions.Clear();
			GetWorld((WorldHandle *)*(int*)((IntPtr)rdPtr + 360)).StrengthBrushes.Clear();
			// Each block is checked for null before being freed with flag 1, which also deletes
			// the block.
			Wrap * p2 = (Wrap *)(*(int*)((IntPtr)rdPtr + 360));
			if (p2 != null)
			{
				DestroyWorldWrap(p2, 1);
			}
			ThreadWrap * p3 = (ThreadWrap *)(*(int*)((IntPtr)rdPtr + 364));
			if (p3 != null)
			{
				DestroyThreadWrap(p3, 1);
			}
			return 0;
		}
		/// <summary>
		/// Allocates the handle first, because SetWorld needs a handle value already in the block.
		/// </summary>
		internal static Wrap * ConstructWorldWrap(Wrap * e)
		{
			AllocWorldHandle((WorldHandle *)e);
			SetWorld((WorldHandle *)e, new PFO());
			return e;
		}
		internal static void * DestroyWorldWrap(Wrap * e, uint i)
		{
			FreeWorldHandle((WorldHandle *)e);
			if ((i & 1U) != 0)
			{
				delete((void *)e);
			}
			return (void *)e;
		}
		internal static void * DestroyThreadWrap(ThreadWrap * e, uint i)
		{
			FreeThreadHandle((ThreadHandle *)e);
			if ((i & 1U) != 0)
			{
				delete((void *)e);
			}
			return (void *)e;
		}

		/// <summary>
		/// Returns 1 on every call.
		/// </summary>
		internal static short HandleRunObject(tagRDATA * rdPtr)
		{
			return 1;
		}

		/// <summary>
		/// The display, pause and continue callbacks return 0 without reading rdPtr.
		/// </summary>
		internal static short DisplayRunObject(tagRDATA * rdPtr)
		{
			return 0;
		}

		internal static short PauseRunObject(tagRDATA * rdPtr)
		{
			return 0;
		}

		internal static short ContinueRunObject(tagRDATA * rdPtr)
		{
			return 0;
		}

		/// <summary>
		/// Save and load report 1 without using hf.
		/// </summary>
		internal static int SaveRunObject(tagRDATA * rdPtr, void * hf)
		{
			return 1;
		}

		internal static int LoadRunObject(tagRDATA * rdPtr, void * hf)
		{
			return 1;
		}

		/// <summary>
		/// Empty app and frame callbacks.
		/// </summary>
		internal static void StartApp(mv * mV, CRunApp * pApp)
		{
		}

		internal static void EndApp(mv * mV, CRunApp * pApp)
		{
		}

		internal static void StartFrame(mv * mV, uint dwReserved, int nFrameIndex)
		{
		}

		internal static void EndFrame(mv * mV, uint dwReserved, int nFrameIndex)
		{
		}

		/// <summary>
		/// No debug tree: a null pointer is returned.
		/// </summary>
		internal static ushort * GetDebugTree(tagRDATA * rdPtr)
		{
			return default(ushort *);
		}

		internal static void GetDebugItem(sbyte * pBuffer, tagRDATA * rdPtr, int id)
		{
		}

		internal static void EditDebugItem(tagRDATA * rdPtr, int id)
		{
		}

		/// <summary>
		/// Same pattern as AllocSetupHandle, for the PFO world.
		/// </summary>
		[DebuggerStepThrough]
		internal static WorldHandle * AllocWorldHandle(WorldHandle * e)
		{
			IntPtr p = (IntPtr)GCHandle.Alloc(null);
			*(int*)e = (int)p.ToPointer();
			return e;
		}

		[DebuggerStepThrough]
		internal static void FreeWorldHandle(WorldHandle * e)
		{
			IntPtr p = (IntPtr)(*(int*)e);
			GCHandle h = GCHandle.FromIntPtr(p);
			h.Free();
			*(int*)e = 0;
		}

		[DebuggerStepThrough]
		internal static WorldHandle * SetWorld(WorldHandle * e, PFO t)
		{
			IntPtr p = (IntPtr)(*(int*)e);
			GCHandle h = GCHandle.FromIntPtr(p);
			h.Target = t;
			return e;
		}

		/// <summary>
		/// True when the dllmain reason is uint.MaxValue, when the vcclrit reason is anything but
		/// uint.MaxValue, or when the dllmain reason is neither 0 nor 1. For example, reason 1 with
		/// the vcclrit reason at uint.MaxValue gives false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal static Boolean IsDllMainReasonSafe()
		{
			return __native_dllmain_reason == uint.MaxValue || __native_vcclrit_reason != uint.MaxValue || (__native_dllmain_reason != 1U && __native_dllmain_reason != 0U);
		}

		/// <summary>
		/// Always returns 0.
		/// </summary>
		internal static int KeepAliveCallback(void * cookie)
		{
			GC.KeepAlive(int.MaxValue);
			return 0;
		}

		/// <summary>
		/// True if per-process start-up exists but has not run, or native start-up exists, has not
		/// run and __native_startup_state is still __uninitialized.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal static Boolean NeedsInitialization()
		{
			return DefaultDomainHasPerProcess() && !defaultDomainInitializedPerProcess || DefaultDomainHasNative() && !defaultDomainInitializedNative && __native_startup_state == __enative_startup_state.__uninitialized;
		}

		internal static void ResetAppDomainInitialized()
		{
			appDomainInitialized = 0;
		}

		internal static void ResetUninitializeStarted()
		{
			uninitializeStarted = 0;
		}

		internal static void ResetDefaultDomainFlag()
		{
			defaultDomainFlag = false;
		}

		internal static void ResetPerAppDomainState()
		{
			perAppDomainState = Progress.State.NotLoaded;
		}

		internal static void ResetNativeState()
		{
			nativeState = Progress.State.NotLoaded;
		}

		internal static void ResetPerProcessState()
		{
			perProcessState = Progress.State.NotLoaded;
		}

		internal static void ResetVtablesState()
		{
			vtablesState = Progress.State.NotLoaded;
		}

		/// <summary>
		/// The message is set first, so if DefaultDomainInitialize throws, Initialize's catch
		/// reports this text.
		/// </summary>
		internal static void InitializeDefaultDomain(LanguageSupport * e)
		{
			SetMessage((MessageHandle *)e, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
			DefaultDomainInitialize();
		}

		/// <summary>
		/// Same message-first order as InitializeDefaultDomain.
		/// </summary>
		[DebuggerStepThrough]
		internal static void RegisterUnloadEvents(LanguageSupport * e)
		{
			SetMessage((MessageHandle *)e, "The C++ module failed to load during registration for the unload events.\n");
			RegisterModuleUninitializer(new EventHandler(DomainUnload));
		}

		internal static void RunAppExitCallback()
		{
			_app_exit_callback();
		}

		/// <summary>
		/// Runs the exit callbacks and clears the per-process flag; the C runtime is shut down and
		/// the native state reset only when native start-up came from the static constructor, and
		/// the native flag is cleared in every case.
		/// </summary>
		internal static int ExitCallback(void * cookie)
		{
			_exit_callback();
			defaultDomainInitializedPerProcess = false;
			if (defaultDomainInitializedNativeFromCCTOR)
			{
				_cexit();
				__native_startup_state = __enative_startup_state.__uninitialized;
				defaultDomainInitializedNativeFromCCTOR = false;
			}
			defaultDomainInitializedNative = false;
			return 0;
		}

		/// <summary>
		/// Only the first call after initialization gets past the Exchange; it decrements
		/// defaultDomainCount and runs the default-domain tear-down when the count reaches 0.
		/// </summary>
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		[PrePrepareMethod]
		internal static void DomainUnload(Object source, EventArgs arguments)
		{
			if (appDomainInitialized != 0)
			{
				if (Interlocked.Exchange(ref uninitializeStarted, 1) == 0)
				{
					Boolean lastDomain = Interlocked.Decrement(ref defaultDomainCount) == 0;
					_app_exit_callback();
					if (lastDomain)
					{
						DefaultDomainUninitialize();
					}
				}
			}
		}

		/// <summary>
		/// Undoes the increment made by Initialize; any failure while doing so is rethrown together
		/// with the original exception.
		/// </summary>
		[DebuggerStepThrough]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		internal static void Cleanup(LanguageSupport * e, Exception innerException)
		{
			try
			{
				Boolean lastDomain = Interlocked.Decrement(ref defaultDomainCount) == 0;
				RunAppExitCallback();
				if (lastDomain)
				{
					DefaultDomainUninitialize();
				}
			}
			catch (Exception exception)
			{
				ThrowNestedModuleLoadException(innerException, exception);
			}
			catch
			{
				ThrowNestedModuleLoadException(innerException, null);
			}
		}

		/// <summary>
		/// The message slot must already hold a handle (see ConstructLanguageSupport), since each
		/// step writes its own failure text there.
		/// </summary>
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		[DebuggerStepThrough]
		internal static void Initialize(LanguageSupport * e)
		{
			Boolean _DoneDecInits = false;
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				SetMessage((MessageHandle *)e, "The C++ module failed to load.\n");
				System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
				try
				{
				}
				finally
				{
					// The increment sits in a finally block of a constrained region, so it and the
					// flag are set together, without interruption between them.
					Interlocked.Increment(ref defaultDomainCount);
					_DoneDecInits = true;
				}
				InitializeLanguageSupport(e);
			}
			catch (Exception exception)
			{
				// Cleanup runs only if the count was raised, so a failure before the increment
				// never lowers it.
				if (_DoneDecInits)
				{
					Cleanup(e, exception);
				}
				ThrowModuleLoadException(GetMessageText((MessageHandle *)e), exception);
			}
			catch
			{
				if (_DoneDecInits)
				{
					Cleanup(e, null);
				}
				ThrowModuleLoadException(GetMessageText((MessageHandle *)e), (Exception)null);
			}
		}

		/// <summary>
		/// Must run before Initialize; DestructLanguageSupport releases the same handle.
		/// </summary>
		internal static LanguageSupport * ConstructLanguageSupport(LanguageSupport * e)
		{
			AllocMessageHandle((MessageHandle *)e);
			return e;
		}

		internal static void DestructLanguageSupport(LanguageSupport * e)
		{
			FreeMessageHandle((MessageHandle *)e);
		}

		[DebuggerStepThrough]
		internal static MessageHandle * AllocMessageHandle(MessageHandle * e)
		{
			IntPtr p = (IntPtr)GCHandle.Alloc(null);
			*(int*)e = (int)p.ToPointer();
			return e;
		}

		[DebuggerStepThrough]
		internal static void FreeMessageHandle(MessageHandle * e)
		{
			IntPtr p = (IntPtr)(*(int*)e);
			GCHandle h = GCHandle.FromIntPtr(p);
			h.Free();
			*(int*)e = 0;
		}

		[DebuggerStepThrough]
		internal static MessageHandle * SetMessage(MessageHandle * e, String t)
		{
			IntPtr p = (IntPtr)(*(int*)e);
			GCHandle h = GCHandle.FromIntPtr(p);
			h.Target = t;
			return e;
		}

		internal static String GetMessageText(MessageHandle * e)
		{
			IntPtr p = (IntPtr)(*(int*)e);
			GCHandle h = GCHandle.FromIntPtr(p);
			return (String)h.Target;
		}

		internal static void RegisterAppDomainExit()
		{
			_atexit_m_appdomain((delegate*<void>)(&AppDomainExitCallback));
		}

		/// <summary>
		/// Tries to initialize once, then rechecks, so false means the domain is still not ready.
		/// </summary>
		[DebuggerStepThrough]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static Boolean EnsureAppDomainReady()
		{
			if (!AppDomainReady())
			{
				InitializeAppDomain();
			}
			return AppDomainReady();
		}

		/// <summary>
		/// Allocates 128 bytes of unmanaged memory and records 32 slots; begin equal to end marks
		/// an empty list. Returns 0 without allocating when the domain is not ready.
		/// </summary>
		[DebuggerStepThrough]
		internal static int _initatexit_m()
		{
			int result = 0;
			if (EnsureAppDomainReady())
			{
				IntPtr p = Marshal.AllocHGlobal(128);
				__onexitbegin_m = (delegate*<void>*)p.ToPointer();
				__onexitend_m = __onexitbegin_m;
				__exit_list_size = 32;
				result = 1;
			}
			return result;
		}

		/// <summary>
		/// Unlike _initatexit_m, returns 1 even when the domain is not ready and nothing was
		/// allocated.
		/// </summary>
		[DebuggerStepThrough]
		internal static int _initatexit_app_domain()
		{
			if (EnsureAppDomainReady())
			{
				IntPtr p = Marshal.AllocHGlobal(128);
				__onexitbegin_app_domain = (delegate*<void>*)p.ToPointer();
				__onexitend_app_domain = __onexitbegin_app_domain;
				__exit_list_size_app_domain = 32;
			}
			return 1;
		}

		/// <summary>
		/// A zero slot returns null; otherwise the stored value is turned back into a GCHandle and
		/// returned boxed.
		/// </summary>
		[DebuggerStepThrough]
		internal static ValueType GetHandleValue(CookieHandle * e)
		{
			uint handle = (uint)(*(int*)e);
			if (handle != 0)
			{
				IntPtr p = new IntPtr(handle);
				return (ValueType)GCHandle.FromIntPtr(p);
			}
			return null;
		}

		[DebuggerStepThrough]
		internal static ModuleHandle GetThisModuleHandle()
		{
			return typeof(ThisModule).Module.ModuleHandle;
		}

		/// <summary>
		/// The pointer's value is treated as a metadata method token of this module; the resolved
		/// method's native entry point is returned as the function pointer.
		/// </summary>
		[DebuggerStepThrough]
		internal static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
		{
			IntPtr ptr;
			ModuleHandle module = GetThisModuleHandle();
			RuntimeMethodHandle method = module.ResolveMethodHandle((int)(void*)methodToken);
			ptr = method.GetFunctionPointer();
			return (delegate*<void*>)ptr.ToPointer();
		}
	}

}  // namespace APF

#pragma warning restore 1591
