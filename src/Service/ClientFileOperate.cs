/*
 * Static file-system helpers: recursive move and copy, single-file search and delete, folder
 * zipping and archive extraction with DotNetZip. Two directories are fixed when the type
 * initializes. Unzipping checks every entry against the target folder before extracting it, so no
 * entry is written outside that folder.
 */
using seldanix.Configuration;
using System;
using System.IO;

namespace seldanix.Service
{
    static class ClientFileOperate
    {
        /// <summary>
        /// DirectoryInfo resolves "." to a full path when the type initializes, so a later
        /// SetCurrentDirectory does not move it.
        /// </summary>
        public static DirectoryInfo workDir = new DirectoryInfo(".");

        /// <summary>
        /// Personal is the user's My Documents folder.
        /// </summary>
        public static DirectoryInfo myDocDir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal));

        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="dir"></param>
        public static void DeleteFolder(string dir)
        {
            // A missing folder is a no-op, and errors while deleting are logged and swallowed.
            try
            {
                if (Directory.Exists(dir))
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(dir);
                    dirInfo.Delete(true);
                }
            }
            catch(Exception ex)
            {
                ErrorLog.WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Moves contents entry by entry, recursing into subfolders; folders themselves stay
        /// behind, emptied. Example: a\x.txt and a\s\y.txt moved to "b" become b\x.txt and
        /// b\s\y.txt, while a and a\s remain. Errors are logged and rethrown.
        /// </summary>
        public static void MoveFolder(string srcPath, string aimPath)
        {
            try
            {
                // 加上兼容
                if (aimPath[aimPath.Length - 1] != Path.DirectorySeparatorChar)
                {
                    // Ensures plain concatenation forms a path: "out" becomes "out\" before file
                    // names are appended. An empty aimPath throws at the index above.
                    aimPath += Path.DirectorySeparatorChar;
                }

                if (!Directory.Exists(aimPath))
                {
                    Directory.CreateDirectory(aimPath);
                }

                // 得到原始目录下的所有文件和文件夹
                string[] fileList = Directory.GetFileSystemEntries(srcPath);

                // 遍历文件和文件夹
                foreach (string file in fileList)
                {
                    // 先当作目录处理
                    if (Directory.Exists(file))
                    {
                        // The recursive call gets a path without a trailing separator; that call
                        // appends one itself.
                        MoveFolder(file, aimPath + Path.GetFileName(file));
                    }
                        // 不是目录则当作文件处理
                    else
                    {
                        // File.Move throws if the target file already exists.
                        File.Move(file, aimPath + Path.GetFileName(file));
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLog.WriteErrorLog(e);
                throw;
            }
        }

        /// <summary>
        /// Same walk as MoveFolder but copying, so the source stays intact; errors are rethrown
        /// without logging.
        /// </summary>
        public static void CopyDir(string srcPath, string aimPath)
        {
            try
            {
                // 加上兼容
                if (aimPath[aimPath.Length - 1] != Path.DirectorySeparatorChar)
                {
                    aimPath += Path.DirectorySeparatorChar;
                }

                if (!Directory.Exists(aimPath))
                {
                    Directory.CreateDirectory(aimPath);
                }

                // 得到原始目录下的所有文件和文件夹
                string[] fileList = Directory.GetFileSystemEntries(srcPath);

                // 遍历文件和文件夹
                foreach (string file in fileList)
                {
                    // 先当作目录处理
                    if (Directory.Exists(file))
                    {
                        CopyDir(file, aimPath + Path.GetFileName(file));
                    }
                        // 不是目录则当作文件处理，同名文件则覆盖
                    else
                    {
                        // true overwrites files of the same name in the target.
                        File.Copy(file, aimPath + Path.GetFileName(file), true);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Looks only at the folder's top level, comparing names with case-sensitive Equals; a
        /// missing folder throws.
        /// </summary>
        public static bool searchFile(string fileName,string filePath)
        {
            DirectoryInfo di = new DirectoryInfo(filePath);
            FileInfo[] infoArray = di.GetFiles();
            foreach (FileInfo fileInfo in infoArray)
            {
                if (fileInfo.Name.Equals(fileName)) return true;
            }
            return false;
        }

        /// <summary>
        /// Joins folder and name with a backslash; returns false instead of throwing when the file
        /// is absent.
        /// </summary>
        public static bool deleteFile(string fileName, string filePath)
        {
            // 判断是否存在
            if (File.Exists(filePath+"\\"+fileName))
            {
                File.Delete(filePath + "\\" + fileName);
                return true;
            }
            return false;
        }

        public static bool deleteFile(string fileName)
        {
            // 判断是否存在
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
                return true;
            }
            return false;
        }

        

        /// <summary>
        /// 将目录压缩成指定文件
        /// </summary>
        /// <param name="fileName">文件名，包含文件所在文件夹</param> 
        public static Boolean zipFile(string fileName)
        {
            // A folder "C:\x\data" is saved as "C:\x\data.zip"; a path that is not a folder
            // returns false.
            if (Directory.Exists(fileName))
            {
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                {
                    zip.AddDirectory(fileName);
                    zip.Save(fileName + ".zip");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 将文件解压到指定位置
        /// </summary>
        public static Boolean unzipFile(string srcPath,string aimPath)
        {
            try
            {
                if (File.Exists(srcPath))
                {
                    // Entries are checked against this absolute base; an empty target means the
                    // current directory.
                    string baseDir = Path.GetFullPath(string.IsNullOrEmpty(aimPath) ? "." : aimPath);
                    using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(srcPath))
                    {
                        // extract all
                        foreach (Ionic.Zip.ZipEntry item in zip)
                        {
                            // Validation runs per entry, so one bad entry stops extraction but
                            // leaves earlier entries written.
                            if (!IsInsideDirectory(baseDir, item.FileName))
                            {
                                throw new IOException("Zip entry is outside the target directory: " + item.FileName);
                            }
                            item.Extract(aimPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                        }
                    }
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static bool IsInsideDirectory(string baseDir, string entryName)
        {
            // Example: base "C:\out" with "sub\f" resolves to "C:\out\sub\f" and passes, "..\x"
            // resolves to "C:\x" and fails. Appending the separator stops "C:\outer" from matching
            // "C:\out"; comparison ignores case.
            string root = baseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string full = Path.GetFullPath(Path.Combine(baseDir, entryName))
                              .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return full.Equals(root, StringComparison.OrdinalIgnoreCase) ||
                   full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
    }
}
