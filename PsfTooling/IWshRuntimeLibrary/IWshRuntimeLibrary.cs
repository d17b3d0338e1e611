/*
 * Declares the COM interfaces of the Windows Script Host object model needed to open and edit
 * shortcut files from managed code. A caller creates the shell through the WshShell interface and
 * calls CreateShortcut with a file path. It casts the returned IDispatch object to IWshShortcut or
 * IWshURLShortcut and reads or sets its properties. For IWshShortcut it then calls Save to write
 * the changes. No state lives on the managed side: every member is a call into the COM object.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// Bound as IDispatch, so each member is invoked by the DispId on it rather than by its
    /// position; the ids must match the shell's shortcut object, while member order here does not
    /// matter. TypeIdentifier makes this local declaration equivalent to any other interface
    /// declared with the same Guid in another assembly.
    /// </summary>
    [System.Runtime.InteropServices.Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [System.Runtime.InteropServices.TypeIdentifier]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Reflection.DefaultMember("FullName")]
    public interface IWshShortcut
    {
        /// <summary>
        /// Read-only default member (DispId 0), returned as a BSTR; it is the path the shortcut
        /// object was created for, and the file Save writes to.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0)]
        string FullName
        {
            // InternalCall with no body: the runtime supplies the call and routes it through
            // IDispatch::Invoke.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispId(0)]
            get;
        }
        /// <summary>
        /// Command-line arguments passed to TargetPath when the shortcut is launched; both
        /// accessors marshal the string as a BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1000)]
        string Arguments
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispId(1000)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1000)]
            [param: System.Runtime.InteropServices.In,
            System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        [System.Runtime.InteropServices.DispId(1001)]
        string Description
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispId(1001)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1001)]
            [param: System.Runtime.InteropServices.In,
            System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        [System.Runtime.InteropServices.DispId(1002)]
        string Hotkey
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispId(1002)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1002)]
            [param: System.Runtime.InteropServices.In,
            System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// Uses the shell's "path,index" text form, e.g. "app.exe,0" for the first icon in app.exe.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1003)]
        string IconLocation
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispId(1003)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1003)]
            [param: System.Runtime.InteropServices.In,
            System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// What the shortcut launches; IWshURLShortcut declares TargetPath with the same DispId
        /// 1005.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1005)]
        string TargetPath
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispId(1005)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1005)]
            [param: System.Runtime.InteropServices.In,
            System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// A plain int with no MarshalAs, so it crosses as a 32-bit integer; WSH uses 1 for normal,
        /// 3 for maximized and 7 for minimized.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1006)]
        int WindowStyle
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1006)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1006)]
            [param: System.Runtime.InteropServices.In]
            set;
        }
        /// <summary>
        /// Folder the target starts in, marshalled as a BSTR like the other string properties.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1007)]
        string WorkingDirectory
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispId(1007)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1007)]
            [param: System.Runtime.InteropServices.In,
            System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// Setting properties only changes the object in memory; Save writes them to the file at
        /// FullName, creating or overwriting it, so it must be called after all the setters.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(2001)]
        void Save();
    }
    /// <summary>
    /// Unlike IWshShortcut, this interface carries no InterfaceType attribute, so the runtime
    /// treats it as dual and binds calls through vtable slots in the order the members are
    /// declared; reordering or inserting members changes which COM method each call reaches.
    /// </summary>
    [Guid("F935DC2B-1CF0-11D0-ADB9-00C04FD58A0B")]
    [TypeIdentifier]
    [ComImport]
    [DefaultMember("FullName")]
    public interface IWshURLShortcut
    {
        /// <summary>
        /// Read-only path of the .url file this object was created for.
        /// </summary>
        [DispId(0)]
        string FullName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(0)]
            get;
        }
        /// <summary>
        /// For a URL shortcut this is the address it opens.
        /// </summary>
        [DispId(1005)]
        string TargetPath
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1005)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1005)]
            [param: In,
            MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
    /// <summary>
    /// The Windows Script Host shell object. Only CreateShortcut is declared, so the interface is
    /// reached through IDispatch by DispId rather than through its vtable; the coclass attribute
    /// lets "new WshShell()" create the shell object by its CLSID.
    /// </summary>
    [Guid("41904400-BE18-11D3-A28B-00104BD35090")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [CoClass(typeof(WshShellClass))]
    public interface WshShell
    {
        /// <summary>
        /// Loads the .lnk or .url file at the path if there is one; the result is an
        /// IWshShortcut or an IWshURLShortcut by the file's extension.
        /// </summary>
        [DispId(1002)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string PathLink);
    }
    /// <summary>
    /// Carries no members: it exists only so its Guid can serve as the CLSID, and instances are
    /// used through the WshShell interface, never as this class type.
    /// </summary>
    [Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")]
    [ComImport]
    public class WshShellClass
    {
    }


}
