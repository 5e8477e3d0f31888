// Stand-in for the C++ runtime's operator new and operator delete, which Module1 reaches from
// CreateRunObject and the Destroy...Wrap functions. Module1 keeps the pointers that new hands out
// in the host's 32-bit slots, so this hands out memory below 2 GiB: an anonymous mmap of libc with
// a low address hint, tried upwards (wrapping round) until the kernel gives the hinted place.
namespace APF
{
	using System;
	using System.Runtime.InteropServices;

	internal unsafe partial class Module1
	{
		private const int PROT_READ_WRITE = 3;
		private const int MAP_PRIVATE_ANONYMOUS = 0x22;
		private const long LOW_LIMIT = 0x80000000L;
		private const long LOW_BASE = 0x10000000L;
		private static long mNextHint = LOW_BASE;
		private static readonly object mNewLock = new object();

		[DllImport("libc", EntryPoint = "mmap", SetLastError = true)]
		private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

		[DllImport("libc", EntryPoint = "munmap", SetLastError = true)]
		private static extern int munmap(IntPtr addr, UIntPtr length);

		public static void * @new(uint p0)
		{
			// Unlike the C++ heap, every block is its own mapping: the size plus an 8-byte header,
			// rounded up to 64 KiB.
			long length = ((long)p0 + 8 + 0xFFFF) & ~0xFFFFL;
			lock (mNewLock)
			{
				for (long tried = 0; tried < LOW_LIMIT - LOW_BASE; tried += length)
				{
					if (mNextHint + length >= LOW_LIMIT)
					{
						mNextHint = LOW_BASE;
					}
					IntPtr hint = new IntPtr(mNextHint);
					IntPtr p = mmap(hint, new UIntPtr((ulong)length), PROT_READ_WRITE, MAP_PRIVATE_ANONYMOUS, -1, IntPtr.Zero);
					mNextHint += length;
					if (p == hint)
					{
						*(long*)p = length;
						return (byte*)p + 8;
					}
					if (p != new IntPtr(-1))
					{
						munmap(p, new UIntPtr((ulong)length));
					}
				}
			}
			throw new OutOfMemoryException("no memory below 2 GiB");
		}

		public static void delete(void * p0)
		{
			if (p0 != null)
			{
				byte* p = (byte*)p0 - 8;
				munmap((IntPtr)p, new UIntPtr((ulong)*(long*)p));
			}
		}
	}
}
