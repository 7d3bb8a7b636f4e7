using System;

namespace DorleVo.Helper {
    static class DatabaseInfo {
        public static string USERNAME { get; set; }
        public static string PASSWORD { get; set; }

        /// <summary>
        /// Null means the credentials file has not been read successfully yet.
        /// </summary>
        public static Uri VERSIONREQUESTURI { get; set; } = null;
        public static Uri DatabaseSource { get; set; }

        /// <summary>
        /// The database entry in the archive. FILENAME starts with it and then holds the name of
        /// the file that the last unzip extracted.
        /// </summary>
        public const string ENTRYNAME = "data.sqlite";
        public static string FILENAME = ENTRYNAME;
        public static string FILEZIP = "setting.db";

        public static string PREFILENAME = "CKDDDT_";

        /// <summary>
        /// Ends with a backslash so file names are appended directly.
        /// </summary>
        public static string PATH = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\DorleVo\\";
    }
}
