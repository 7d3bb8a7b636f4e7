/*
 * Tests StringListFile, the '$'-separated list behind history and bookmarks. Adding, moving,
 * removing and trimming must change both the list in memory and its file under DatabaseInfo.PATH,
 * and a fresh instance reads that file back. Each test instance uses its own random file name, and
 * Reread waits out the constructor's unawaited load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DorleVo.Helper;
using Xunit;

namespace DorleVo.Tests
{
    /// <summary>
    /// History and bookmarks, built as the Dictionary page builds them.
    /// </summary>
    public class StringListFileTests : IDisposable
    {
        /// <summary>
        /// The random name keeps one test from reading a list that another test saved.
        /// </summary>
        private readonly string fileName = "history-" + Guid.NewGuid().ToString("N") + ".dat";

        public StringListFileTests()
        {
            // The folder has to exist before a list can be saved; CreateDirectory does nothing
            // when it is already there.
            Directory.CreateDirectory(DatabaseInfo.PATH);
        }

        public void Dispose()
        {
            // File.Delete does not throw for a missing file, so a test that never saved still
            // disposes cleanly.
            File.Delete(DatabaseInfo.PATH + fileName);
        }

        /// <summary>
        /// The constructor starts the read without waiting for it; this waits until the list is
        /// filled, for two seconds at most.
        /// </summary>
        private static List<string> Reread(string fileName, int limit)
        {
            var list = new StringListFile(fileName, '$', limit);
            // A list that is still loading looks the same as an empty one, so for a missing file
            // this waits out the whole limit and then returns empty.
            for (int i = 0; i < 200 && list.Count == 0; i++)
            {
                Thread.Sleep(10);
            }
            return list;
        }

        [Fact]
        public void AddPutsTheNewestFirstAndSavesItForTheNextStart()
        {
            var histories = new StringListFile(fileName, '$', 30);
            histories.Add("tuk");
            histories.Add("pteah");

            // The cast works because StringListFile is a List<string>; the second add comes first.
            Assert.Equal(new[] { "pteah", "tuk" }, (List<string>)histories);
            Assert.Equal(new[] { "pteah", "tuk" }, Reread(fileName, 30));
        }

        [Fact]
        public void MoveToFirstAndRemoveChangeTheSavedList()
        {
            var remembers = new StringListFile(fileName, '$', 100);
            remembers.Add("a");
            remembers.Add("b");
            remembers.Add("c");

            // From c, b, a, the item a moves to the front and the other two keep their order,
            // which gives a, c, b.
            remembers.MoveToFirst("a");
            Assert.Equal(new[] { "a", "c", "b" }, (List<string>)remembers);

            Assert.True(remembers.Remove("c"));
            // An absent item gives false and leaves the list unchanged.
            Assert.False(remembers.Remove("missing"));
            Assert.False(remembers.Contains("c"));
            Assert.Equal(new[] { "a", "b" }, Reread(fileName, 100));
        }

        [Fact]
        public void TheSavedListIsTrimmedToTheLimit()
        {
            var histories = new StringListFile(fileName, '$', 30);
            // Thirty-one adds against a limit of 30: w1 was added first, so it sits last and is
            // dropped.
            for (int i = 1; i <= 31; i++)
            {
                histories.Add("w" + i);
            }

            Assert.Equal(30, histories.Count);
            Assert.False(histories.Contains("w1"));
            List<string> saved = Reread(fileName, 30);
            Assert.Equal(30, saved.Count);
            Assert.Equal("w31", saved[0]);
            // The newest item, w31, is first, and w2 is the oldest one that survives the trim.
            Assert.Equal("w2", saved[29]);
        }

        [Fact]
        public void AMissingFileGivesAnEmptyList()
        {
            Assert.Empty(Reread(fileName, 30));
        }
    }
}
