/*
 * Helpers shared by the program. CryptionToolTrayIconIsExisted looks through the buttons of the
 * notification area toolbars (Shell_TrayWnd > TrayNotifyWnd > SysPager > ToolbarWindow32, and the
 * overflow area NotifyIconOverflowWindow > ToolbarWindow32) for an icon with a given tooltip. The
 * toolbars belong to explorer, so each button's TBBUTTON and then its text, which is the icon's
 * tooltip, are fetched into memory allocated in explorer's process and read back.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CryptionTool
{
	public class Common
	{
		private const int TB_GETBUTTON = 0x417;			// WM_USER + 23
		private const int TB_BUTTONCOUNT = 0x418;		// WM_USER + 24
		private const int TB_GETBUTTONTEXTW = 0x44B;	// WM_USER + 75
		private const int PROCESS_VM_OPERATION = 0x8, PROCESS_VM_READ = 0x10;
		private const int MEM_COMMIT = 0x1000, MEM_RELEASE = 0x8000, PAGE_READWRITE = 0x4;

		[DllImport("user32.dll")]
		private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int processId);
		[DllImport("kernel32.dll")]
		private static extern IntPtr OpenProcess(int access, bool inherit, int processId);
		[DllImport("kernel32.dll")]
		private static extern IntPtr VirtualAllocEx(IntPtr process, IntPtr address, IntPtr size, int type, int protect);
		[DllImport("kernel32.dll")]
		private static extern bool VirtualFreeEx(IntPtr process, IntPtr address, IntPtr size, int type);
		[DllImport("kernel32.dll")]
		private static extern bool ReadProcessMemory(IntPtr process, IntPtr address, byte[] buffer, IntPtr size, out IntPtr read);
		[DllImport("kernel32.dll")]
		private static extern bool CloseHandle(IntPtr handle);

		/// <summary>
		/// True when the notification area holds an icon whose tooltip is tip; false otherwise and
		/// on any failure.
		/// </summary>
		public static bool CryptionToolTrayIconIsExisted(string tip)
		{
			try
			{
				IntPtr tray = Child(Child(Child(MainForm.FindWindow("Shell_TrayWnd", null), "TrayNotifyWnd"), "SysPager"), "ToolbarWindow32");
				IntPtr overflow = Child(MainForm.FindWindow("NotifyIconOverflowWindow", null), "ToolbarWindow32");
				return tip != null && (ToolbarHasTip(tray, tip) || ToolbarHasTip(overflow, tip));
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static IntPtr Child(IntPtr parent, string className)
		{
			return parent == IntPtr.Zero ? IntPtr.Zero : MainForm.FindWindowEx(parent, IntPtr.Zero, className, IntPtr.Zero);
		}

		private static bool ToolbarHasTip(IntPtr toolbar, string tip)
		{
			int processId;
			if (toolbar == IntPtr.Zero || GetWindowThreadProcessId(toolbar, out processId) == 0)
			{
				return false;
			}
			IntPtr process = OpenProcess(PROCESS_VM_OPERATION | PROCESS_VM_READ, false, processId);
			if (process == IntPtr.Zero)
			{
				return false;
			}
			// One buffer in explorer takes a TBBUTTON (32 bytes in a 64-bit explorer) and then the
			// button text. Only idCommand at offset 4 is read back, the same in both layouts, and
			// the text is copied into the buffer by the toolbar, so no pointer of explorer's is
			// followed and a 32-bit CryptionTool works with a 64-bit explorer.
			int size = Math.Max(32, (tip.Length + 1) * 2);
			byte[] buffer = new byte[size];
			IntPtr remote = VirtualAllocEx(process, IntPtr.Zero, (IntPtr)size, MEM_COMMIT, PAGE_READWRITE);
			try
			{
				int count = remote == IntPtr.Zero ? 0 : MainForm.SendMessage(toolbar.ToInt32(), TB_BUTTONCOUNT, 0, IntPtr.Zero);
				IntPtr read;
				for (int i = 0; i < count; i++)
				{
					if (MainForm.SendMessage(toolbar.ToInt32(), TB_GETBUTTON, i, remote) == 0
						|| !ReadProcessMemory(process, remote, buffer, (IntPtr)8, out read))
					{
						continue;
					}
					int id = BitConverter.ToInt32(buffer, 4);
					// The text, the tooltip, is fetched only when its length, asked first, fits.
					if (MainForm.SendMessage(toolbar.ToInt32(), TB_GETBUTTONTEXTW, id, IntPtr.Zero) == tip.Length
						&& MainForm.SendMessage(toolbar.ToInt32(), TB_GETBUTTONTEXTW, id, remote) == tip.Length
						&& ReadProcessMemory(process, remote, buffer, (IntPtr)(tip.Length * 2), out read)
						&& Encoding.Unicode.GetString(buffer, 0, tip.Length * 2) == tip)
					{
						return true;
					}
				}
				return false;
			}
			finally
			{
				if (remote != IntPtr.Zero)
				{
					VirtualFreeEx(process, remote, IntPtr.Zero, MEM_RELEASE);
				}
				CloseHandle(process);
			}
		}
	}
}
