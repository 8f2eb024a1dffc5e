using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SeldeTia.Util
{
    /// <summary>
    /// Folder and file-name helpers shared by the stack splitter, the volume renderer, the
    /// stitcher and the image processor.
    /// </summary>
    public static class DirectoryTools
    {
        #region Folders
        /// <summary>
        /// Immediate subfolders, sorted by name so output numbering follows the folder names. A
        /// missing folder is created and gives an empty list.
        /// </summary>
        public static List<string> GetFolders(string Folder)
        {
            CheckIfFolderExists(Folder, true);
            List<string> _Folders = Directory.GetDirectories(Folder).ToList();
            _Folders.Sort();
            return _Folders;
        }

        /// <summary>
        /// Returns whether the folder existed before the call, so a folder created here still
        /// reports false.
        /// </summary>
        public static bool CheckIfFolderExists(string Folder, bool Create)
        {
            bool _bExists = Directory.Exists(Folder);
            if (!_bExists & Create)
            {
                Directory.CreateDirectory(Folder);
            }
            return _bExists;
        }

        /// <summary>
        /// True when images can be saved into the folder. A missing folder is created, so the
        /// save that follows finds it already there. An empty or invalid path gives false.
        /// </summary>
        public static bool CheckSavingFolder(string Folder)
        {
            bool _bReturn = false;
            try
            {
                CheckIfFolderExists(Folder, true);
                _bReturn = Directory.Exists(Folder);
            }
            catch
            {
                _bReturn = false;
            }
            return _bReturn;
        }

        /// <summary>
        /// Free physical memory in bytes.
        /// </summary>
        public static ulong GetAvaliableMemory()
        {
            return new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory;
        }
        #endregion

        #region Files
        /// <summary>
        /// Images in the top folder only, sorted by name. Matching ignores case and takes the
        /// same extensions as IndigoStitcher.Tools.GetImageFiles, so ".JPG" files are listed too.
        /// A missing folder gives an empty list.
        /// </summary>
        public static List<string> GetImageFiles(string Folder)
        {
            List<string> _Images = new List<string>();
            try
            {
                _Images = Directory.EnumerateFiles(Folder, "*.*", SearchOption.TopDirectoryOnly)
                    .Where(s => s.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)
                        || s.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase)
                        || s.EndsWith(".tif", StringComparison.OrdinalIgnoreCase)
                        || s.EndsWith(".tiff", StringComparison.OrdinalIgnoreCase)
                        || s.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase)).ToList();
                _Images.Sort();
            }
            catch
            {
                // ignored
            }
            return _Images;
        }

        /// <summary>
        /// The entries of UpdatedList that are not in LastList, in UpdatedList's order.
        /// </summary>
        public static List<string> CompareLists(List<string> UpdatedList, List<string> LastList)
        {
            List<string> _Difference = new List<string>();
            foreach (string item in UpdatedList)
            {
                if (!LastList.Contains(item))
                {
                    _Difference.Add(item);
                }
            }
            return _Difference;
        }

        /// <summary>
        /// BaseDirectory\ImagePrefix + the number padded to six digits + "." + the enum name, or
        /// ".jpeg" when isJPEG is set. Prefix "img", 42 and bmp give "img000042.bmp".
        /// </summary>
        public static string ImageSavePathCreator(string BaseDirectory, string ImagePrefix, int ImageNumber, MiteRex.Properties.ImgType imgType, bool Create = false, bool isJPEG = false)
        {
            string _sExtension = isJPEG ? "jpeg" : Enum.GetName(typeof(MiteRex.Properties.ImgType), imgType);
            return ImageSavePathCreator(BaseDirectory, ImagePrefix, ImageNumber, _sExtension, Create);
        }

        /// <summary>
        /// The same name with the extension given without its dot. The folder is created only when
        /// Create is set.
        /// </summary>
        public static string ImageSavePathCreator(string BaseDirectory, string ImagePrefix, int ImageNumber, string Extension, bool Create = false)
        {
            string _sImageSavePath = BaseDirectory + "\\" + ImagePrefix + ImageNumber.ToString().PadLeft(6, '0') + "." + Extension;
            if (!Directory.Exists(BaseDirectory + "\\") && Create)
            {
                Directory.CreateDirectory(BaseDirectory + "\\");
            }
            return _sImageSavePath;
        }
        #endregion
    }
}
