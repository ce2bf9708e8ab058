using System.Reflection;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// A minimal local declaration of the Windows Script Host shortcut interface; TypeIdentifier
    /// lets it stand for the COM type by its GUID. Calls go through IDispatch by DispId, so the
    /// members left out shift nothing.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [DefaultMember("FullName")]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [TypeIdentifier]
    public interface IWshShortcut
    {
        [DispId(0)]
        string FullName { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0)] get; }
        [DispId(1003)]
        string IconLocation { [return: MarshalAs(UnmanagedType.BStr)] [DispId(1003)] get; [param: MarshalAs(UnmanagedType.BStr)][param: In][DispId(1003)] set; }
        [DispId(1005)]
        string TargetPath { [return: MarshalAs(UnmanagedType.BStr)] [DispId(1005)] get; [param: MarshalAs(UnmanagedType.BStr)][param: In][DispId(1005)] set; }
        /// <summary>
        /// The value 1 passed in by CreateShortcut requests a normal window.
        /// </summary>
        [DispId(1006)]
        int WindowStyle { [DispId(1006)] get; [param: In][DispId(1006)] set; }

        [DispId(2001)]
        void Save();
    }
}
