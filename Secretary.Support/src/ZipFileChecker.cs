/*
 * Checks a zip file without unpacking it to disk. The file must exist, open as a zip with the
 * Ionic library, and let every non-directory entry decompress into a stream that discards the
 * data. Any exception at any step yields false.
 */
using System;
using System.IO;

namespace Evratra.Secretary.Support
{
    class ZipFileChecker
    {
        public static bool IsZipFileValid(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    // Stream.Null discards every byte, so extraction only proves that the data can
                    // be read.
                    Stream sink = Stream.Null;
                    using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(path))
                    {
                        try
                        {
                            foreach (Ionic.Zip.ZipEntry entry in zip)
                            {
                                if (entry.IsDirectory) continue;
                                entry.Extract(sink);
                            }
                        }
                        catch (Exception) { return false; }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
