namespace APF
{
	// The module's own records kept in the host's 32-bit slots: one int each, holding a GCHandle.
	internal struct Wrap { internal int handle; }
	/// <summary>
	/// Like Wrap, an int rather than IntPtr, so it fits a 32-bit host slot.
	/// </summary>
	internal struct SetupWrap { internal int handle; }
	internal struct ThreadWrap { internal int handle; }
}
