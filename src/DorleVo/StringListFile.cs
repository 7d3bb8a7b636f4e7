/*
 * Keeps a most-recent-first list of strings in memory and mirrors it to a file under
 * DatabaseInfo.PATH, with the items joined by a split character. The constructor starts an
 * asynchronous load without waiting for it. Add, Remove, Clear and MoveToFirst each rewrite the
 * whole file, and read or write errors are swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DorleVo {
    /// <summary>
    /// List string add to the file with split character. Can be read later on
    /// </summary>
    internal class StringListFile{
        List<string> stringList = new List<string>();

        char split;
        string fileName;
        int limit;

        public int Count {
            get { return stringList.Count; }
        }

        /// <summary>
        /// Returns the live inner list, not a copy, so edits made through it reach the file only at
        /// the next call that saves.
        /// </summary>
        public static implicit operator List<string>(StringListFile obj) {
            return obj.stringList;
        }

        public StringListFile(string fileName, char split, int limit) {
            this.split = split;
            this.fileName = fileName;
            this.limit = limit;

            getAll();
        }

        public StringListFile(string fileName, int limit) {
            split = ',';
            this.fileName = fileName;
            this.limit = limit;

            getAll();
        }

        private async void getAll() {
            try {
                string myData = "";
                using (StreamReader sr = File.OpenText(Helper.DatabaseInfo.PATH + fileName)) {
                    myData = await sr.ReadToEndAsync();
                }
                string[] sData = myData?.Split(split);
                if (sData != null)
                    foreach (var item in sData) {
                        // Skipping empty pieces drops the leading separator that listToString
                        // writes before every item.
                        if (!item.Equals("") && stringList.Count <= limit) {
                            stringList.Add(item);
                        }
                    }
            }
            catch (Exception) { }
        }

        public void Clear() {
            stringList.Clear();

            save();
        }

        public void Add(string item) {
            stringList.Insert(0, item);

            save();
        }

        private void save() {
            try {
                using (StreamWriter outputFile = new StreamWriter(Helper.DatabaseInfo.PATH + fileName)) {
                    outputFile.Write(listToString(stringList));
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Puts the separator before each item and, once limit items are written, trims the list
        /// itself to limit. With split ',', limit 2 and [c, b, a], record is ",c,b" and
        /// RemoveRange(2, 1) drops a.
        /// </summary>
        private string listToString(List<string> itemList) {
            string record = "";
            int count = 0;

            foreach (var item in itemList) {
                record += split.ToString() + item;

                count++;
                if (count >= limit) {
                    itemList.RemoveRange(count, itemList.Count - limit);
                    break;
                }
            }

            return record;
        }

        public bool Contains(string item) {
            bool result = false;

            try { result = stringList.Contains(item); }
            catch (NullReferenceException) {
                return false;
            }

            return result;
        }

        public bool Remove(string item) {
            bool rmvd = stringList.Remove(item);

            save();

            return rmvd;
        }

        /// <summary>
        /// Remove then Add moves an existing item to index 0 without duplicating it, and the save
        /// inside Add writes both changes.
        /// </summary>
        public void MoveToFirst(string item) {
            stringList.Remove(item);
            Add(item);
        }
    }
}
