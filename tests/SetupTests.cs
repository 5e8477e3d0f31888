/*
 * Drives the object's setup dialog without a user. A WinForms timer finds the visible dialog by
 * its title and clicks a named button. Meanwhile, CreateObject or EditObject waits for the answer
 * and returns it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using APF;
using Xunit;

public unsafe class SetupTests
{
	// Plays the user: once the setup dialog shows, clicks one of its buttons.
	static int Answer(string button, bool edit)
	{
		// Zeroed 64-byte edit data record handed to the dialog.
		IntPtr edPtr = Marshal.AllocHGlobal(64);
		for (int i = 0; i < 64; i++)
		{
			((byte*)edPtr)[i] = 0;
		}
		// A WinForms timer ticks through the message loop that the modal dialog runs, so it fires
		// while CreateObject or EditObject is still blocked.
		Timer clicker = new Timer();
		clicker.Interval = 200;
		clicker.Tick += delegate
		{
			foreach (Form form in Application.OpenForms)
			{
				if (form.Visible && form.Text == "Advanced Path Finding object")
				{
					// Stopping first keeps later ticks from clicking again.
					clicker.Stop();
					((Button)form.Controls[button]).PerformClick();
					return;
				}
			}
		};
		clicker.Start();
		int answer = edit ? Module1.EditObject(null, null, null, (tagEDATA_V1*)edPtr) : Module1.CreateObject(null, null, (tagEDATA_V1*)edPtr);
		clicker.Dispose();
		Assert.Equal(0, *(int*)(edPtr + 20));
		Marshal.FreeHGlobal(edPtr);
		return answer;
	}

	[Fact]
	public void CreateAndEditAnswerOKAndCancel()
	{
		// Create answers 0 for OK and -1 for Cancel. Edit answers 1 for OK and 0 for Cancel.
		Assert.Equal(0, Answer("okButton", false));
		Assert.Equal(-1, Answer("cancelButton", false));
		Assert.Equal(1, Answer("okButton", true));
		Assert.Equal(0, Answer("cancelButton", true));
	}
}
