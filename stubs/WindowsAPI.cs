// Stand-in for the maker's Sage.UI.WindowsAPI library: window handles as owners, file icons and
// Windows shortcut (.lnk) files, written from the calls that tsShellTasks makes.
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Sage.UI.WindowsAPI
{
	/// <summary>
	/// A window handle as a dialog owner.
	/// </summary>
	public class Win32Window : IWin32Window
	{
		private readonly IntPtr _handle;

		/// <summary>
		/// Wraps a window handle.
		/// </summary>
		public Win32Window(int handle)
		{
			_handle = new IntPtr(handle);
		}

		/// <summary>The window handle.</summary>
		public IntPtr Handle
		{
			get { return _handle; }
		}
	}

	/// <summary>
	/// The shell's icons of files.
	/// </summary>
	public static class Shell32
	{
		/// <summary>The file's 16 pixel icon.</summary>
		public static Icon GetShellSmallIcon(string path)
		{
			return GetIcon(path, 16);
		}

		/// <summary>The file's 32 pixel icon.</summary>
		public static Icon GetShellLargeIcon(string path)
		{
			return GetIcon(path, 32);
		}

		/// <summary>
		/// An .ico file's own icon, else the icon associated with the file, in the size asked.
		/// </summary>
		private static Icon GetIcon(string path, int size)
		{
			if (string.Equals(Path.GetExtension(path), ".ico", StringComparison.OrdinalIgnoreCase))
			{
				return new Icon(path, size, size);
			}
			using (Icon icon = Icon.ExtractAssociatedIcon(path))
			{
				return icon == null ? null : new Icon(icon, size, size);
			}
		}
	}

	/// <summary>
	/// Reads a Windows shortcut (.lnk) file in the shell link binary format.
	/// </summary>
	public class ShellLinkFile
	{
		private const int HEADER_SIZE = 0x4C;
		private const int HAS_ID_LIST = 0x01;
		private const int HAS_LINK_INFO = 0x02;
		private const int IS_UNICODE = 0x80;

		private string _linkFile;
		private string _basePath;
		private string[] _strings;

		/// <summary>
		/// Reads the shortcut file.
		/// </summary>
		/// <exception cref="InvalidDataException">The file is not a shell link.</exception>
		public void Open(string path)
		{
			byte[] data = File.ReadAllBytes(path);
			if (data.Length < HEADER_SIZE || BitConverter.ToInt32(data, 0) != HEADER_SIZE || data[4] != 0x01 || data[5] != 0x14 || data[6] != 0x02)
			{
				throw new InvalidDataException(string.Format("{0} is not a shell link file", path));
			}
			_linkFile = path;
			int flags = BitConverter.ToInt32(data, 0x14);
			int offset = HEADER_SIZE;
			if ((flags & HAS_ID_LIST) != 0)
			{
				offset += 2 + BitConverter.ToUInt16(data, offset);
			}
			_basePath = null;
			if ((flags & HAS_LINK_INFO) != 0)
			{
				_basePath = ReadLinkInfoPath(data, offset);
				offset += BitConverter.ToInt32(data, offset);
			}
			// NAME, RELATIVE_PATH, WORKING_DIR, COMMAND_LINE_ARGUMENTS, ICON_LOCATION: each present when its flag (0x04 << i) is set.
			_strings = new string[5];
			for (int i = 0; i < _strings.Length; i++)
			{
				if ((flags & (0x04 << i)) != 0)
				{
					int count = BitConverter.ToUInt16(data, offset);
					offset += 2;
					int bytes = (flags & IS_UNICODE) != 0 ? count * 2 : count;
					_strings[i] = ((flags & IS_UNICODE) != 0 ? Encoding.Unicode : Encoding.Default).GetString(data, offset, bytes);
					offset += bytes;
				}
			}
		}

		/// <summary>
		/// Finds the target: the stand-in reads the path the link holds and searches no further.
		/// </summary>
		public void Resolve(IntPtr windowHandle)
		{
			if (_strings == null)
			{
				throw new InvalidOperationException("No shell link is open");
			}
		}

		/// <summary>
		/// The target's path: the local base path, else the relative path taken from the link's folder.
		/// </summary>
		public string GetPath()
		{
			if (_basePath != null || _strings[1] == null)
			{
				return _basePath;
			}
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(_linkFile), _strings[1].Replace('\\', Path.DirectorySeparatorChar)));
		}

		/// <summary>The command line arguments.</summary>
		public string GetArguments()
		{
			return _strings[3];
		}

		/// <summary>The working directory.</summary>
		public string GetWorkingDirectory()
		{
			return _strings[2];
		}

		/// <summary>
		/// Closes the link.
		/// </summary>
		public void Close()
		{
			_strings = null;
		}

		/// <summary>
		/// Reads LinkInfo's local base path and common path suffix (the Unicode ones when present).
		/// </summary>
		private static string ReadLinkInfoPath(byte[] data, int linkInfo)
		{
			int headerSize = BitConverter.ToInt32(data, linkInfo + 4);
			int linkInfoFlags = BitConverter.ToInt32(data, linkInfo + 8);
			if ((linkInfoFlags & 0x01) == 0)
			{
				return null;
			}
			if (headerSize >= 0x24)
			{
				return ReadString(data, linkInfo + BitConverter.ToInt32(data, linkInfo + 0x1C), true)
					+ ReadString(data, linkInfo + BitConverter.ToInt32(data, linkInfo + 0x20), true);
			}
			return ReadString(data, linkInfo + BitConverter.ToInt32(data, linkInfo + 0x10), false)
				+ ReadString(data, linkInfo + BitConverter.ToInt32(data, linkInfo + 0x18), false);
		}

		/// <summary>
		/// Reads a null-terminated string.
		/// </summary>
		private static string ReadString(byte[] data, int offset, bool unicode)
		{
			int end = offset;
			int step = unicode ? 2 : 1;
			while (end + step <= data.Length && (data[end] != 0 || (unicode && data[end + 1] != 0)))
			{
				end += step;
			}
			return (unicode ? Encoding.Unicode : Encoding.Default).GetString(data, offset, end - offset);
		}
	}
}
