// Stand-in for the C++/CLI runtime's module start-up that Module1 (decompiled from a C++/CLI module)
// refers to: its state enums, its language-support record, its GCHandle records and the members the
// start-up reads. No job runs through the start-up here; these only let Module1 compile and load.
namespace b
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
		internal r message;
	}

	internal sealed class ThisModule { }

	// one int each, holding a GCHandle (see Module1.AllocWorldHandle)
	internal struct c { internal int handle; }
	internal struct d { internal int handle; }
	internal struct f { internal int handle; }
	internal struct r { internal int handle; }
	internal struct w { internal int handle; }

	internal unsafe partial class Module1
	{
		internal static uint __native_dllmain_reason = uint.MaxValue;
		internal static uint __native_vcclrit_reason = uint.MaxValue;
		internal static __enative_startup_state __native_startup_state;
		internal static bool cq;
		internal static bool cs;
		internal static bool cw;
		internal static int ct;
		internal static uint dc;
		internal static delegate*<void>* dd;
		internal static delegate*<void>* de;

		internal static bool ec() { return false; }
		internal static bool ed() { return false; }
		internal static void ef() { }
		internal static void et(LanguageSupport * e) { }
		internal static void ew() { }
		internal static void fg() { }
		internal static bool fh() { return true; }
		internal static void fj() { }
		internal static void _app_exit_callback() { }
		internal static void _exit_callback() { }
		internal static void _atexit_m_appdomain(delegate*<void> p0) { }
	}
}
