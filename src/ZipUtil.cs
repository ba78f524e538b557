/*
 * Wraps the ZipUtils zip call and rewrites a text file from the system default encoding into
 * GB18030, overwriting the source file when no destination is given.
 */
using System;
using System.Text;
using System.IO;

namespace UpgradeAccout
{
    public class ZipUtil {
        public Boolean doZip(String path, String zipPath, String name) {
            return ZipUtils.doZip(path, zipPath, name);
        }

        public void ConvertFileEncoding(string sourceFile, string destFile) {
            // 设置destFile默认为sourceFile文件
            if (string.IsNullOrEmpty(destFile))
            {
                destFile = sourceFile;
            }
            File.WriteAllText(destFile, File.ReadAllText(sourceFile, Encoding.Default), Encoding.GetEncoding("GB18030"));
        }
    }
}
