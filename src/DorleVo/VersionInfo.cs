/*
 * Obtains the newest data version and download URL for the startup check. The first call copies
 * file.dat from the assembly's folder to a temp file and decrypts it with FileManager, using a key
 * from the serial2 setting. It stores the file's three ';'-separated fields in DatabaseInfo as the
 * request URI, username and password, and later calls reuse them while the URI is set. It then
 * POSTs the username and password as JSON and deserializes the reply into a VersionInfo.
 */
using DorleVo.Helper;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks; 

namespace DorleVo {
    public class VersionInfo {
        public string Version { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// Callers get these defaults when no request is made or when it fails.
        /// </summary>
        public VersionInfo() {
            Version = "0";
            Url = "http://localhost/";
        }

        public static async Task<VersionInfo> GetVersionInfo() {
            VersionInfo vf = new VersionInfo();
            
            //requesting...
            if (DatabaseInfo.VERSIONREQUESTURI == null) {
                // CodeBase is a file URI, and its unescaped Path gives the local path of the
                // assembly, whose directory holds file.dat.
                UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                string path = Uri.UnescapeDataString(uri.Path);

                string decryptedFile = Path.Combine(Path.GetTempPath(), DateTime.Now.Subtract(DateTime.MinValue).TotalSeconds.ToString().Replace(".", "") + "fileData.tmp");
                string encryptedFile = Path.Combine(Path.GetTempPath(), DateTime.Now.Subtract(DateTime.MinValue).TotalSeconds.ToString().Replace(".", "") + "file.tmp");

                try {
                    File.Copy(Path.Combine(Path.GetDirectoryName(path), "file.dat"), encryptedFile);
                }
                catch (Exception) { }

                await FileManager.DecryptFileAsync(encryptedFile, decryptedFile, FileManager.getKey(Properties.Settings.Default.serial2));

                using (StreamReader sr = File.OpenText(decryptedFile)) {
                    string[] dataSplit = sr.ReadToEnd().Split(';');

                    // Fewer than three fields, or a first field that is not an absolute URI,
                    // throws here and resets the URI to null, which skips the request below.
                    try {
                        DatabaseInfo.VERSIONREQUESTURI = new Uri(dataSplit[0]);
                        DatabaseInfo.USERNAME = dataSplit[1];
                        DatabaseInfo.PASSWORD = dataSplit[2];
                    }
                    catch (Exception) {
                        DatabaseInfo.VERSIONREQUESTURI = null;
                    }
                }

                if (File.Exists(decryptedFile)) { new FileInfo(decryptedFile).Delete(); }
                if (File.Exists(encryptedFile)) { new FileInfo(encryptedFile).Delete(); }
            }

            dynamic setting = new System.Dynamic.ExpandoObject();
            setting.username = DatabaseInfo.USERNAME;
            setting.password = DatabaseInfo.PASSWORD;

            string json = "";
            await Task.Run(() => {

                json = JsonConvert.SerializeObject(setting);

                // A file.dat that could not be read leaves no address, and vf its defaults.
                if (DatabaseInfo.VERSIONREQUESTURI == null) return;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(DatabaseInfo.VERSIONREQUESTURI);
                // The timeout covers GetRequestStream and GetResponse. A timeout is caught below,
                // and vf keeps its defaults.
                request.Timeout = 4000; //in ms
                request.ContentType = "application/json";
                request.Method = "POST";

                try {
                    using (var streamWriter = new StreamWriter(request.GetRequestStream())) {
                        streamWriter.Write(json);
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                }
                catch (Exception) { }

                try {
                    using (var streamReader = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream())) {
                        string resData = streamReader.ReadToEnd();
                        // Json.NET builds vf through the parameterless constructor, so a reply
                        // without Version or Url keeps that default.
                        vf = (VersionInfo)JsonConvert.DeserializeObject(resData, typeof(VersionInfo));
                    }
                }
                catch (Exception) { }
            });

            return vf;
        }
    }

}
