/*
 * Deletes the DorleVo folder and all its contents from the machine-wide application data
 * directory, if that folder exists.
 */
using System;
using System.IO;
using System.Security.AccessControl;

namespace uninstall
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                       @"\DorleVo\";
            if (Directory.Exists(path))
            {
                // Passing true removes files and subfolders too, because a non-recursive delete
                // throws on a non-empty directory.
                Directory.Delete(path, true);
            }
        }
    }
}
