using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using Microsoft.Win32;

namespace SolrirelContextMenuHandler
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214E8-0000-0000-C000-000000000046")]
    public interface IShellExtInit
    {
        void Initialize(IntPtr pidlFolder, IntPtr pDataObj, IntPtr hKeyProgID);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214E4-0000-0000-C000-000000000046")]
    public interface IContextMenu
    {
        [PreserveSig]
        int QueryContextMenu(IntPtr hMenu, uint iMenu, uint idCmdFirst, uint idCmdLast, uint uFlags);
        void InvokeCommand(IntPtr pici);
        void GetCommandString(UIntPtr idCmd, uint uFlags, IntPtr pReserved, StringBuilder pszName, uint cchMax);
    }

    /// <summary>
    /// Explorer context-menu handler for files: its one command hands the selected files to
    /// LanleRo.exe, which sits in this DLL's folder.
    /// </summary>
    [ComVisible(true), Guid("6C1F4A52-8E3B-4D2A-9B7C-3F5E2D1A0B84"), ClassInterface(ClassInterfaceType.None)]
    public class ContextMenuHandler : IShellExtInit, IContextMenu
    {
        private const string HandlersKey = @"*\shellex\ContextMenuHandlers\";
        private const uint CMF_DEFAULTONLY = 0x1;
        private const uint MF_STRING = 0x0, MF_BYPOSITION = 0x400;
        private const ushort CF_HDROP = 15;
        private string[] files = new string[0];

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern uint DragQueryFile(IntPtr hDrop, uint iFile, StringBuilder lpszFile, int cch);

        [DllImport("ole32.dll")]
        private static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool InsertMenu(IntPtr hMenu, uint uPosition, uint uFlags, UIntPtr uIDNewItem, string lpNewItem);

        public void Initialize(IntPtr pidlFolder, IntPtr pDataObj, IntPtr hKeyProgID)
        {
            IDataObject data = (IDataObject)Marshal.GetObjectForIUnknown(pDataObj);
            FORMATETC fe = new FORMATETC { cfFormat = (short)CF_HDROP, dwAspect = DVASPECT.DVASPECT_CONTENT, lindex = -1, tymed = TYMED.TYMED_HGLOBAL };
            STGMEDIUM stm;
            data.GetData(ref fe, out stm);
            try
            {
                files = new string[DragQueryFile(stm.unionmember, 0xFFFFFFFF, null, 0)];
                for (uint i = 0; i < files.Length; i++)
                {
                    StringBuilder path = new StringBuilder(260);
                    DragQueryFile(stm.unionmember, i, path, path.Capacity);
                    files[i] = path.ToString();
                }
            }
            finally
            {
                ReleaseStgMedium(ref stm);
            }
        }

        public int QueryContextMenu(IntPtr hMenu, uint iMenu, uint idCmdFirst, uint idCmdLast, uint uFlags)
        {
            if ((uFlags & CMF_DEFAULTONLY) != 0 || files.Length == 0)
                return 0;
            InsertMenu(hMenu, iMenu, MF_BYPOSITION | MF_STRING, (UIntPtr)idCmdFirst, "Upload with LanleRo");
            return 1;
        }

        /// <summary>
        /// Starts LanleRo.exe with the files as one argument, joined by '*' with spaces written as %20.
        /// </summary>
        public void InvokeCommand(IntPtr pici)
        {
            // CMINVOKECOMMANDINFO: cbSize and fMask, then hwnd, then lpVerb: the offset of the command, 0 for
            // ours, or a verb string.
            IntPtr verb = Marshal.ReadIntPtr(pici, 8 + IntPtr.Size);
            if (verb != IntPtr.Zero)
                return;
            string dir = Path.GetDirectoryName(typeof(ContextMenuHandler).Assembly.Location);
            Process.Start(Path.Combine(dir, "LanleRo.exe"), "\"" + string.Join("*", files).Replace(" ", "%20") + "\"");
        }

        public void GetCommandString(UIntPtr idCmd, uint uFlags, IntPtr pReserved, StringBuilder pszName, uint cchMax)
        {
        }

        [ComRegisterFunction]
        public static void Register(Type t)
        {
            Registry.ClassesRoot.CreateSubKey(HandlersKey + t.GUID.ToString("B")).Close();
        }

        [ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            Registry.ClassesRoot.DeleteSubKey(HandlersKey + t.GUID.ToString("B"), false);
        }
    }
}
