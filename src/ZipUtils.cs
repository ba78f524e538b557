/*
 * Zips a folder's contents or one file into zipPath\name, replacing an existing archive. Any
 * failure is logged and returned as false rather than thrown.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace UpgradeAccout
{
    public class ZipUtils
    {
        /// <summary>
        /// 把文件夹或文件path压缩为zipPath文件夹下的name，成功返回true
        /// </summary>
        public static bool doZip(string path, string zipPath, string name)
        {
            try
            {
                Directory.CreateDirectory(zipPath);
                string zipFile = Path.Combine(zipPath, name);
                // The old archive must go first because both create calls throw IOException when
                // the target file already exists.
                if (File.Exists(zipFile))
                {
                    File.Delete(zipFile);
                }
                if (Directory.Exists(path))
                {
                    // The folder's contents become the archive's root entries; the folder itself
                    // is not added as a level.
                    ZipFile.CreateFromDirectory(path, zipFile);
                }
                else
                {
                    // Any path that is not an existing folder is treated as a file; a missing file
                    // throws inside CreateEntryFromFile and ends in the catch.
                    using (ZipArchive archive = ZipFile.Open(zipFile, ZipArchiveMode.Create))
                    {
                        archive.CreateEntryFromFile(path, Path.GetFileName(path));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                return false;
            }
        }
    }
}
