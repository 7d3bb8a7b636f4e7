/*
 * Encrypts a data file with a key built from the current time and stores that key, scaled and
 * semicolon-separated, in the serial1 application setting. Later it decrypts such a file with the
 * key read back from that setting and extracts one named entry from the resulting zip. UnzipAsync
 * chains getKey, DecryptFileAsync and extraction, so decryption uses whatever key the last
 * EncryptFileAsync saved. The extracted name is written to the shared static
 * DatabaseInfo.FILENAME, which the next UnzipAsync call deletes first.
 */
using System;
using Newtonsoft.Json;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Text;

namespace DorleVo.Helper
{
    /// <summary>
    /// Class to handle files
    /// </summary>
    static class FileManager
    {
        /// <summary>
        /// Erase a block of memory that it cannot be recover
        /// </summary>
        /// <param name="Destination">pointer address</param>
        /// <param name="Length">size to erase</param>
        [DllImport("KERNEL32.DLL", EntryPoint = "RtlZeroMemory")]
        public static extern bool ZeroMemory(IntPtr Destination, int Length);

        /// <summary>
        /// Decrypt and unzip file
        /// </summary>
        /// <param name="zipFile">*.zip filename</param>
        /// <param name="outputPath">Exported file path</param>
        public static async Task<bool> UnzipAsync(string zipFile, string outputPath)
        {
            if (File.Exists(Path.Combine(outputPath, DatabaseInfo.FILENAME)))
            {
                new FileInfo(Path.Combine(outputPath, DatabaseInfo.FILENAME)).Delete();
            }
            // The decrypted zip is only an intermediate file under a fixed name in outputPath; the
            // finally block below deletes it again.
            string newZip = Path.Combine(outputPath, DatabaseInfo.FILEZIP);
            if (File.Exists(newZip))
            {
                new FileInfo(newZip).Delete();
            }
            // The key text comes from the serial1 setting written by EncryptFileAsync. On failure
            // nothing is extracted and DatabaseInfo.FILENAME keeps its old value, although that
            // file was already deleted above.
            if (!await DecryptFileAsync(zipFile, newZip,
                getKey(Properties.Settings.Default.serial1)))
            {
                return false;
            }
            return await Task.Run(() =>
            {
                bool returnvalue = true;
                try
                {
                    using (ZipArchive archive = ZipFile.OpenRead(newZip))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            // An entry that fails to extract makes the method return false. It
                            // still returns true if no entry matched.
                            try
                            {
                                if (entry.FullName == DatabaseInfo.ENTRYNAME)
                                {
                                    // Each extraction gets a new name: milliseconds since
                                    // DateTime.MinValue with the decimal point dropped, e.g.
                                    // 63800000000000.5 becomes "638000000000005", between the
                                    // PREFILENAME prefix and ".tmp".
                                    string db3File = DatabaseInfo.PREFILENAME +
                                        DateTime.Now.Subtract(DateTime.MinValue).TotalMilliseconds
                                        .ToString().Replace(".", "") + ".tmp";
                                    entry.ExtractToFile(Path.Combine(outputPath, db3File));
                                    // Other code and the next UnzipAsync call find the database
                                    // through this shared name; if several entries matched, the
                                    // last one wins.
                                    DatabaseInfo.FILENAME = db3File;
                                }
                            }
                            catch (Exception)
                            {
                                returnvalue = false;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Reached when the decrypted zip cannot be opened or its entry list cannot be
                    // read.
                    returnvalue = false;
                }
                finally
                {
                    // Runs on success and on failure, so the decrypted zip is removed after
                    // extraction either way.
                    if (File.Exists(newZip))
                    {
                        new FileInfo(newZip).Delete();
                    }
                }
                return returnvalue;
            });
        }

        /// <summary>
        /// Get key from serial number
        /// </summary>
        public static string getKey(string keys)
        {
            // Reverses the encoding in EncryptFileAsync, where each item is a byte times five and
            // the text ends with ';'. Split therefore leaves one trailing empty item, which is why
            // the array has Length - 1 slots. For example, "245;250;" gives 49 and 50, i.e. "12".
            string[] key = keys.Split(';');
            char[] akey = new char[key.Length - 1];
            int i = 0;
            foreach (string c in key)
            {
                // Empty items are skipped, and the index check keeps writes inside the array.
                if (c != "" && i < key.Length - 1)
                {
                    akey[i++] = (char)(Convert.ToInt32(c) / 5);
                }
            }
            return new string(akey);
        }

        /// <summary>
        /// Create encrypt file
        /// </summary>
        /// <param name="inputFile">Data file</param>
        /// <param name="outputFile">Export file</param>
        public static async Task<bool> EncryptFileAsync(string inputFile, string outputFile)
        {
            return await Task.Run(() =>
            {
                try
                {
                    using (var rijndaelManaged = new RijndaelManaged())
                    {
                        // Seconds since DateTime.MinValue with four decimals, formatted by the
                        // current culture; this text is later stored as the key.
                        string skey = DateTime.Now.Subtract(DateTime.MinValue).TotalSeconds.ToString("F4");
                        var key = System.Text.Encoding.UTF8.GetBytes(skey);
                        // The same UTF-8 text serves as key and IV. CreateEncryptor takes only a
                        // 16, 24 or 32 byte key and a 16 byte IV; the eleven whole digits, the
                        // point and four fixed decimals always give 16.
                        var IV = System.Text.Encoding.UTF8.GetBytes(skey);
                        // The output stream is opened before the CryptoStream that wraps it and
                        // disposed after it, so the final padded block is flushed before the file
                        // closes.
                        using (var fsOutput = new FileStream(outputFile, FileMode.Create))
                        using (var encryptor = rijndaelManaged.CreateEncryptor(key, IV))
                        using (var cryptoStream = new CryptoStream(fsOutput,
                                       encryptor, CryptoStreamMode.Write))
                        using (var fsInput = new FileStream(inputFile, FileMode.Open))
                        {
                            int data;
                            while ((data = fsInput.ReadByte()) != -1)
                                cryptoStream.WriteByte((byte)data);
                        }
                        // The key is stored only after the using block has closed the file. Each
                        // key byte becomes its value times five plus ';', e.g. the digit '6' (byte
                        // 54) becomes "270;".
                        string encodedKey = "";
                        foreach (byte b in key)
                        {
                            encodedKey += (b * 5).ToString() + ";";
                        }
                        Properties.Settings.Default.serial1 = encodedKey;
                        Properties.Settings.Default.Save();
                    }
                }
                catch (Exception)
                {
                    // Any exception, including one while saving settings, gives false; the output
                    // file may already exist by then.
                    return false;
                }
                return true;
            });
        }

        /// <summary>
        /// Create decrypt file from encrypt
        /// </summary>
        /// <param name="inputFile">Encrypted file</param>
        /// <param name="outputFile">New file</param>
        /// <param name="skey">Key</param>
        public async static Task<bool> DecryptFileAsync(string inputFile, string outputFile, string skey)
        {
            return await Task.Run(() =>
            {
                try
                {
                    using (var rijndaelManaged = new RijndaelManaged())
                    {
                        var key = Encoding.UTF8.GetBytes(skey);
                        var IV = Encoding.UTF8.GetBytes(skey);
                        // Read mode decrypts while fsInput is consumed; a wrong key usually throws
                        // when the last block's padding is checked, which lands in the catch.
                        using (var fsInput = new FileStream(inputFile, FileMode.Open))
                        using (var fsOutput = new FileStream(outputFile, FileMode.Create))
                        using (var decryptor = rijndaelManaged.CreateDecryptor(key, IV))
                        using (var cryptoStream = new CryptoStream(fsInput,
                                       decryptor, CryptoStreamMode.Read))
                        {
                            int data;
                            while ((data = cryptoStream.ReadByte()) != -1)
                                fsOutput.WriteByte((byte)data);
                        }
                    }
                }
                catch (Exception)
                {
                    // This method does not call Save, so the reset is made in memory only.
                    Properties.Settings.Default.dbVersion = 0;
                    return false;
                }
                return true;
            });
        }
    }
}
