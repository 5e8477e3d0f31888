using System;
using System.Runtime.InteropServices;
using APF;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A host's run object: a zeroed record of GetRunObjectDataSize bytes, as the host makes it.
public unsafe sealed class RunObject : IDisposable
{
	public readonly tagRDATA* rdPtr;

	public RunObject()
	{
		int size = Module1.GetRunObjectDataSize(null, null);
		// AllocHGlobal does not clear memory, so the record is zeroed by hand to match the host.
		rdPtr = (tagRDATA*)Marshal.AllocHGlobal(size);
		for (int i = 0; i < size; i++)
		{
			((byte*)rdPtr)[i] = 0;
		}
		Module1.CreateRunObject(rdPtr, null, null);
	}

	public PFO World
	{
		get { return Module1.GetWorld((WorldHandle*)*(int*)((IntPtr)rdPtr + 360)); }
	}

	public void Dispose()
	{
		// The run object is destroyed while its memory is still allocated, so freeing comes last.
		Module1.DestroyRunObject(rdPtr, 0);
		Marshal.FreeHGlobal((IntPtr)rdPtr);
	}
}
