/*
 * Static helpers that reset, create and copy folders on the local disk. Each copied file gets the
 * NotContentIndexed attribute added, so Windows indexing leaves the copies out. CopyDirectory
 * works depth first: it copies the files of the current folder, then calls itself for each
 * subfolder with the same overwrite and skip flags. ClearFolder and the skip mode of CopyDirectory
 * absorb exceptions, while CreateFolder, CopyUnIndexedFiles and the non-skip mode let them reach
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Evratra.AuthServices;

namespace Evratra.Secretary.Support.Common
{
    public static class DirUtils
    {
        /// <summary>
        /// Deletes the folder and its contents, then recreates it empty. Each step has its own try,
        /// so a failed delete, such as when the folder is missing, still lets the create run;
        /// errors from either step are dropped.
        /// </summary>
        public static void ClearFolder(string folder)
        {
            try
            {
                Directory.Delete(folder, true);
            }
            catch
            {
            }
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch
            {
            }
        }

        public static void CreateFolder(string folder)
        {
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }
        /// <summary>
        /// Overwrites des if it exists, then adds NotContentIndexed while keeping the attributes it
        /// already has.
        /// </summary>
        public static void CopyUnIndexedFiles(string source, string des)
        {
            System.IO.File.Copy(source, des, true);
            FileInfo fileInfo = new FileInfo(des);
            fileInfo.Attributes = fileInfo.Attributes | FileAttributes.NotContentIndexed;
        }
        public static void CopyDirectory(string source, string destination, bool overwrite)
        {
            CopyDirectory(source, destination, overwrite, false);
        }
        public static void CopyDirectory(string source, string destination, bool overwrite, bool skip)
        {
            // The destination is created first, so the file copies and the deeper recursive calls
            // have a folder to write into.
            if (!Directory.Exists(destination))
            {
                Directory.CreateDirectory(destination);
            }

            DirectoryInfo info = new DirectoryInfo(source);
            // With skip true, a file that fails to copy is passed over and the rest still copy;
            // with skip false, the first failure stops the whole copy and propagates.
            if (skip)
            {
                foreach (FileInfo fileInfo in info.GetFiles())
                {
                    try
                    {
                        string destFile = System.IO.Path.Combine(destination, fileInfo.Name);
                        fileInfo.CopyTo(destFile, overwrite);
                        FileInfo fileInfoDest = new FileInfo(destFile);
                        fileInfoDest.Attributes = fileInfoDest.Attributes | FileAttributes.NotContentIndexed;
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                foreach (FileInfo fileInfo in info.GetFiles())
                {
                    string destFile = System.IO.Path.Combine(destination, fileInfo.Name);
                    fileInfo.CopyTo(destFile, overwrite);
                    FileInfo fileInfoDest = new FileInfo(destFile);
                    fileInfoDest.Attributes = fileInfoDest.Attributes | FileAttributes.NotContentIndexed;
                }
            }

            foreach (DirectoryInfo childInfo in info.GetDirectories())
            {
                // The child destination is joined with a backslash, so the copy mirrors the source
                // tree one level per call.
                CopyDirectory(childInfo.FullName, destination + @"\" + childInfo.Name, overwrite, skip);
            }
        }

    }
}
