using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Drawing;


namespace PhoneBrowseUI.Converts.IconConverter
{
    /// <summary>
    /// Uses the shell to extract icons from files.
    /// </summary>
    public class IconExtractor
    {
        /// <summary>
        /// Constant values follow the Win32 FILE_ATTRIBUTE_* definitions; only NORMAL and DIRECTORY
        /// are passed to the shell.
        /// </summary>
        private const uint FILE_ATTRIBUTE_READONLY = 1;
        private const uint FILE_ATTRIBUTE_HIDDEN = 2;
        private const uint FILE_ATTRIBUTE_SYSTEM = 4;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const uint FILE_ATTRIBUTE_ARCHIVE = 0x20;
        private const uint FILE_ATTRIBUTE_DEVICE = 0x40;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private const uint FILE_ATTRIBUTE_TEMPORARY = 0x100;
        private const uint FILE_ATTRIBUTE_SPARSE_FILE = 0x200;
        private const uint FILE_ATTRIBUTE_REPARSE_POINT = 0x400;
        private const uint FILE_ATTRIBUTE_COMPRESSED = 0x800;
        private const uint FILE_ATTRIBUTE_OFFLINE = 0x1000;
        private const uint FILE_ATTRIBUTE_NOT_CONTENT_INDEXED = 0x2000;
        private const uint FILE_ATTRIBUTE_ENCRYPTED = 0x4000;
        private const uint FILE_ATTRIBUTE_VIRTUAL = 0x10000;

        /// <summary>
        /// Constant values follow the Win32 SHGFI_* flags passed to SHGetFileInfo.
        /// </summary>
        private const uint SHGFI_ICON = 0x000000100; // get icon
        private const uint SHGFI_DISPLAYNAME = 0x000000200; // get display name
        private const uint SHGFI_TYPENAME = 0x000000400; // get type name
        private const uint SHGFI_ATTRIBUTES = 0x000000800; // get attributes
        private const uint SHGFI_ICONLOCATION = 0x000001000; // get icon location
        private const uint SHGFI_EXETYPE = 0x000002000; // return exe type
        private const uint SHGFI_SYSICONINDEX = 0x000004000; // get system icon index
        private const uint SHGFI_LINKOVERLAY = 0x000008000; // put a link overlay on icon
        private const uint SHGFI_SELECTED = 0x000010000; // show icon in selected state
        private const uint SHGFI_ATTR_SPECIFIED = 0x000020000; // get only specified attributes
        /// <summary>
        /// Large icon is the zero flag, so leaving out SHGFI_SMALLICON is what selects it.
        /// </summary>
        private const uint SHGFI_LARGEICON = 0x000000000; // get large icon
        private const uint SHGFI_SMALLICON = 0x000000001; // get small icon
        private const uint SHGFI_OPENICON = 0x000000002; // get open icon
        private const uint SHGFI_SHELLICONSIZE = 0x000000004; // get shell size icon
        private const uint SHGFI_PIDL = 0x000000008; // pszPath is a pidl
        private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010; // use passed dwFileAttribute

        [DllImport("shell32")]
        private static extern int SHGetFileInfo(string pszPath,
                                                uint dwFileAttributes,
                                                out SHFILEINFO psfi,
                                                uint cbFileInfo,
                                                uint flags);

        [DllImport("user32")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Returns an icon for a given file - indicated by the path parameter.
        /// </summary>
        /// <param name="path">Pathname for file.</param>
        /// <param name="smallIcon">Whether to get the small icon.</param>
        /// <param name="isDirectory">is Directory</param>
        /// <returns>The icon image, or null on failure.</returns>
        public static ImageSource GetIcon(string path, bool smallIcon, bool isDirectory)
        {
            // With SHGFI_USEFILEATTRIBUTES the shell does not open the path and picks the icon
            // from its name and the given attributes, so paths that exist only on the device still
            // get their type's icon.
            uint flags = SHGFI_ICON | SHGFI_USEFILEATTRIBUTES;
            
            if (smallIcon)
            {
                flags |= SHGFI_SMALLICON;
            }

            uint attributes = FILE_ATTRIBUTE_NORMAL;
            if (isDirectory)
            {
                // The directory bit makes the shell return a folder icon whatever extension the
                // name has.
                attributes |= FILE_ATTRIBUTE_DIRECTORY;
            }

            SHFILEINFO fi;
            ImageSource iSource = null;
            // A zero return means the shell found no icon, so null is returned without touching
            // fi.
            if (SHGetFileInfo(path, attributes, out fi, (uint)Marshal.SizeOf(typeof(SHFILEINFO)), flags) != 0)
            {
                try
                {
                    // An empty rect takes the whole icon, and empty size options keep its native
                    // pixel size.
                    iSource = Imaging.CreateBitmapSourceFromHIcon(
                                fi.hIcon,
                                new Int32Rect(0, 0, 0, 0),
                                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                }
                catch (Exception)
                {
                    // Conversion errors yield null, so the caller shows no image instead of
                    // failing.
                    iSource = null;
                }
                finally
                {
                    DestroyIcon(fi.hIcon);
                }
               
            }
            else
            { return default(ImageSource); }

            return iSource;
        }

        #region Nested type: SHFILEINFO

        /// <summary>
        /// Field order and the 260 and 80 character sizes must match the native SHFILEINFO layout,
        /// because Marshal.SizeOf of this struct is passed as cbFileInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            /// <summary>
            /// Gets or sets the icon handle.
            /// </summary>
            public IntPtr hIcon;
      
            /// <summary>
            /// Gets or sets the system icon index.
            /// </summary>
            public int iIcon;
      
            /// <summary>
            /// Gets or sets dw attribute.
            /// </summary>
            public uint dwAttributes;
      
            /// <summary>
            /// Gets or sets szDisplayName.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
      
            /// <summary>
            /// Gets or sets szTypeName.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        #endregion        
    }
}
