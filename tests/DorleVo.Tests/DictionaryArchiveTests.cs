/*
 * Runs the dictionary archive round trip: each test builds a one-row SQLite database in its own
 * temporary folder and zips it as a downloaded archive. FileManager then encrypts that zip into
 * the stored archive name and unpacks it again, and WordContext reads the row back. The other
 * tests check that unpacking with a mismatched serial1 fails and sets dbVersion to zero, and that
 * getKey turns a semicolon list into a key.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using DorleVo.Helper;
using DorleVo.Properties;
using Microsoft.Data.Sqlite;
using Xunit;

namespace DorleVo.Tests
{
    /// <summary>
    /// The stored dictionary archive: encrypted by InitializeDatabase, unpacked for WordContext.
    /// </summary>
    public class DictionaryArchiveTests : IDisposable
    {
        /// <summary>
        /// The Guid makes the name unique, and xUnit creates a new instance for every test, so no
        /// two tests share a folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "archive-" + Guid.NewGuid().ToString("N"));

        public DictionaryArchiveTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes the database, the zip and the stored archive that
            // the test left inside the folder.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A downloaded archive: a zip whose entry data.sqlite holds one headword.
        /// </summary>
        private string MakeDownloadedZip()
        {
            string database = Path.Combine(folder, "data.sqlite");
            // The using block closes the connection before the database file is packed into the
            // zip below.
            using (var connection = new SqliteConnection("Data Source=" + database))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "CREATE TABLE lexicalentry (id TEXT PRIMARY KEY, writtenForm TEXT, partOfSpeech TEXT, wordRoot TEXT, pronunciation TEXT);" +
                    "INSERT INTO lexicalentry VALUES ('L1', 'ទឹក', 'ន', '', 'ទឹក');";
                command.ExecuteNonQuery();
            }
            string zip = Path.Combine(folder, "database.db");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                // The entry is named data.sqlite, as it is in a downloaded archive.
                archive.CreateEntryFromFile(database, "data.sqlite");
            }
            return zip;
        }

        [Fact]
        public async Task EncryptedArchiveUnpacksToADatabaseThatWordContextReads()
        {
            string zip = MakeDownloadedZip();
            string stored = Path.Combine(folder, DatabaseInfo.FILEZIP);

            // The key is the clock's seconds as text and must be 16 characters long at any time.
            for (int i = 0; i < 30; i++)
            {
                // Each call overwrites stored, so only the last encryption is the one unpacked
                // below, and thirty calls check the key length at several clock readings.
                Assert.True(await FileManager.EncryptFileAsync(zip, stored));
                Assert.Equal(16, FileManager.getKey(Settings.Default.serial1).Length);
            }

            // The second unpack, as after a retry, finds the database entry again.
            for (int i = 0; i < 2; i++)
            {
                // The second pass unpacks over the file left by the first, so it also shows that
                // an existing target does not make UnzipAsync fail.
                Assert.True(await FileManager.UnzipAsync(stored, Path.GetTempPath()));

                Assert.StartsWith(DatabaseInfo.PREFILENAME, DatabaseInfo.FILENAME);
                Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), DatabaseInfo.FILENAME)));
                using (var context = new WordContext())
                {
                    Assert.Equal("ទឹក", context.Lexicalentry.Single().writtenForm);
                }
            }
            // This file lies in the system temp folder, outside the test folder, so Dispose would
            // not remove it.
            File.Delete(Path.Combine(Path.GetTempPath(), DatabaseInfo.FILENAME));
        }

        [Fact]
        public async Task AWrongKeyFailsTheUnzipAndResetsTheVersion()
        {
            string zip = MakeDownloadedZip();
            // A key the stored archive was not encrypted with.
            Settings.Default.serial1 = "270;245;";
            // A nonzero version makes the reset to 0 visible.
            Settings.Default.dbVersion = 5;

            Assert.False(await FileManager.UnzipAsync(zip, folder));

            Assert.Equal(0, Settings.Default.dbVersion);
        }

        [Fact]
        public void GetKeyDecodesTheTimesFiveForm()
        {
            // Each semicolon-ended entry gives one character of the key, so two entries give a
            // two-character key.
            Assert.Equal("61", FileManager.getKey("270;245;"));
        }
    }
}
