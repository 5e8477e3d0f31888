// Stand-in for the C++/CLI runtime's module start-up that Module1 (decompiled from a C++/CLI module)
// refers to: its state enums, its language-support record, its GCHandle records and the members the
// start-up reads. No job runs through the start-up here; these only let Module1 compile and load.
namespace APF
{
	using System;

	internal static class Progress
	{
		internal enum State
		{
			NotLoaded,
			Started,
			Completed
		}
	}

	internal enum __enative_startup_state
	{
		__uninitialized,
		__initializing,
		__initialized
	}

	internal struct _EXCEPTION_POINTERS { }

	internal struct LanguageSupport
	{
		internal MessageHandle message;
	}

	internal sealed class ThisModule { }

	// one int each, holding a GCHandle (see Module1.AllocWorldHandle)
	internal struct WorldHandle { internal int handle; }
	internal struct SetupHandle { internal int handle; }
	internal struct ThreadHandle { internal int handle; }
	internal struct MessageHandle { internal int handle; }
	internal struct CookieHandle { internal int handle; }

	internal unsafe partial class Module1
	{
		internal static uint __native_dllmain_reason = uint.MaxValue;
		internal static uint __native_vcclrit_reason = uint.MaxValue;
		internal static __enative_startup_state __native_startup_state;
		internal static bool defaultDomainInitializedPerProcess;
		internal static bool defaultDomainInitializedNative;
		internal static bool defaultDomainInitializedNativeFromCCTOR;
		internal static int defaultDomainCount;
		internal static uint __exit_list_size;
		internal static delegate*<void>* __onexitend_m;
		internal static delegate*<void>* __onexitbegin_m;

		internal static bool DefaultDomainHasPerProcess() { return false; }
		internal static bool DefaultDomainHasNative() { return false; }
		internal static void DefaultDomainInitialize() { }
		internal static void InitializeLanguageSupport(LanguageSupport * e) { }
		internal static void DefaultDomainUninitialize() { }
		internal static void InitializeAppDomain() { }
		internal static bool AppDomainReady() { return true; }
		internal static void AppDomainExitCallback() { }
		internal static void _app_exit_callback() { }
		internal static void _exit_callback() { }
		/// <summary>
		/// The argument is ignored. The C++/CLI runtime's version registers it to run at AppDomain
		/// exit, so here nothing registered ever runs.
		/// </summary>
		internal static void _atexit_m_appdomain(delegate*<void> p0) { }
	}
}
