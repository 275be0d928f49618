/*
 * File, path and color utilities. CopyXmlDocument rewrites an XML file under a new path, and the
 * Try* path helpers split a path string without touching the disk. IsValidLamaFilePath checks a
 * target path against the folder on disk and one of the LamaFileExtension extensions.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;

namespace LayerManager.Helpers
{
    internal static class MiscHelpers
    {
        /// <summary>
        /// Copies by loading and saving the document, so the new file is re-serialized rather than
        /// byte-identical. A missing source does nothing, and an existing target is replaced.
        /// </summary>
        internal static void CopyXmlDocument(string oldfile, string newfile)
        {
            if (File.Exists(oldfile))
            {
                // load old file in XMlDocument
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched while loading.
                doc.XmlResolver = null;
                doc.Load(oldfile);
                // save new file
                if (File.Exists(newfile))
                    File.Delete(newfile);
                doc.Save(newfile);
            }
        }
        /// <summary>
        /// Negative factors scale each channel toward 0, e.g. -0.25 multiplies by 0.75. Positive
        /// factors move it toward 255, e.g. red 100 with 0.5 gives 155 × 0.5 + 100 = 177.5, cut to
        /// 177. Alpha is kept. Factors outside -1..1 push channels beyond 0..255, where FromArgb
        /// throws.
        /// </summary>
        internal static Color ChangeColorBrightness(Color color, float correctionFactor)
        {
            float red = color.R;
            float green = color.G;
            float blue = color.B;

            if (correctionFactor < 0)
            {
                correctionFactor = 1 + correctionFactor;
                red *= correctionFactor;
                green *= correctionFactor;
                blue *= correctionFactor;
            }
            else
            {
                red = (255 - red) * correctionFactor + red;
                green = (255 - green) * correctionFactor + green;
                blue = (255 - blue) * correctionFactor + blue;
            }

            return Color.FromArgb(color.A, (int)red, (int)green, (int)blue);
        }
        /// <summary>
        /// Returns everything before the last separator, e.g. "C:\maps\a.lama" gives "C:\maps". A
        /// path with no separator returns false.
        /// </summary>
        internal static bool TryGetFolderPath(string filePath, out string folderPath)
        {
            folderPath = string.Empty;

            if (string.IsNullOrWhiteSpace(filePath))
                return false;

            // Backslashes, as TryGetFileName expects, and forward slashes both separate folders.
            int lastIndex = filePath.LastIndexOfAny(new[] { '\\', '/' });

            if (lastIndex >= 0)
            {
                folderPath = filePath.Substring(0, lastIndex);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Gives the name between the last backslash and the last dot, without the extension, e.g.
        /// "C:\maps\roads.v2.lama" gives "roads.v2". Paths with only forward slashes, with no dot,
        /// or with a dot only inside a folder name return false.
        /// </summary>
        internal static bool TryGetFileName(string filePath, out string fileName)
        {
            fileName = string.Empty;

            if (string.IsNullOrWhiteSpace(filePath))
                return false;

            int lastBackslashIndex = filePath.LastIndexOf("\\");
            int lastDotIndex = filePath.LastIndexOf(".");

            if (lastBackslashIndex >= 0 && lastDotIndex > lastBackslashIndex)
            {
                int length = lastDotIndex - lastBackslashIndex - 1;
                fileName = filePath.Substring(lastBackslashIndex + 1, length);
                return true;
            }

            return false;
        }
        internal static bool FilePathExists(this string path)
        {
            return File.Exists(path);
        }
        /// <summary>
        /// Checks the path string only: the folder must exist but the file need not. The name must
        /// be at least six characters, so ".lama" alone fails. The extension is compared
        /// case-sensitively, so ".LAMA" is rejected.
        /// </summary>
        internal static bool IsValidLamaFilePath(this string path, LamaFileExtension lmfileExtension = LamaFileExtension.lama)
        {
            if(string.IsNullOrWhiteSpace(path))
                return false;
            // is it a directory
            string directory = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                return false;

            string fileName = Path.GetFileName(path);
            if (string.IsNullOrEmpty(fileName) || fileName.Length < 6)
                return false;

            string extension = Path.GetExtension(path);
            if (string.IsNullOrEmpty(extension) || extension != "." + lmfileExtension.ToString())
                return false;

            return true;
        }
        /// <summary>
        /// Member names are used as the extension text via ToString, so renaming a member changes
        /// the accepted extension.
        /// </summary>
        public enum LamaFileExtension
        {
            lama, lamaproject

        }
    }
}
