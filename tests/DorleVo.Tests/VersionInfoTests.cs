/*
 * Tests VersionInfo.GetVersionInfo, which reads the server address and login from the shipped
 * file.dat using serial2, stores them in DatabaseInfo, and posts the login as JSON to get a
 * version and a download URL. Without a server, or when file.dat does not decrypt, it answers
 * version 0 and a default URL. The constructor resets this static state because every test shares
 * it.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DorleVo.Helper;
using DorleVo.Properties;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorleVo.Tests
{
    /// <summary>
    /// The version request, with the file.dat and serial2 that ship with DorleVo.
    /// </summary>
    public class VersionInfoTests
    {
        /// <summary>
        /// This is the address the shipped file.dat is expected to give; the listener test serves
        /// on the same host and port.
        /// </summary>
        private const string ServerAddress = "http://localhost:8085/index.php/api/v1/version";

        public VersionInfoTests()
        {
            // Under Mono, Settings.Save writes the settings that were not read yet as empty, and
            // serial2 among them (the archive tests save); Reset puts back the shipped values.
            Settings.Default.Reset();
            // Makes GetVersionInfo read file.dat again.
            DatabaseInfo.VERSIONREQUESTURI = null;
        }

        [Fact]
        public async Task ReadsTheServerAndLoginAndAnswersTheDefaultsWithNoServer()
        {
            VersionInfo versionInfo = await VersionInfo.GetVersionInfo();

            // The address is stored even though no server answers, so it is set before the request
            // is sent.
            Assert.Equal(ServerAddress, DatabaseInfo.VERSIONREQUESTURI.ToString());
            Assert.Equal("dorlevo", DatabaseInfo.USERNAME);
            Assert.Equal("vo-dict-2026", DatabaseInfo.PASSWORD);
            Assert.Equal("0", versionInfo.Version);
            Assert.Equal("http://localhost/", versionInfo.Url);
        }

        [Fact]
        public async Task AFileDatThatDoesNotDecryptGivesTheDefaults()
        {
            // A key that file.dat was not encrypted with.
            Settings.Default.serial2 = "325;325;325;325;325;325;325;325;325;325;325;325;325;325;325;325;";

            VersionInfo versionInfo = await VersionInfo.GetVersionInfo();
            // The reset comes before the asserts, so a failing assert cannot leave the wrong
            // serial2 for the next test.
            Settings.Default.Reset();

            // A failed decryption leaves the address null, as the constructor set it.
            Assert.Null(DatabaseInfo.VERSIONREQUESTURI);
            Assert.Equal("0", versionInfo.Version);
            Assert.Equal("http://localhost/", versionInfo.Url);
        }

        [Fact]
        public async Task PostsTheLoginAndReturnsTheServersVersionAndUrl()
        {
            using (var listener = new HttpListener())
            {
                // This prefix matches the host and port in file.dat, so the request from
                // GetVersionInfo reaches this listener.
                listener.Prefixes.Add("http://localhost:8085/");
                listener.Start();
                // GetContext blocks, so serving runs on a background task that is already waiting
                // when the request is sent.
                Task<string> served = Task.Run(() =>
                {
                    // Only one request is served; a second would find no one waiting.
                    HttpListenerContext context = listener.GetContext();
                    string posted = new StreamReader(context.Request.InputStream).ReadToEnd();
                    byte[] answer = Encoding.UTF8.GetBytes("{\"Version\": \"7\", \"Url\": \"http://localhost:8085/database.zip\"}");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    // Close ends the response so that the client can finish reading the JSON.
                    context.Response.Close();
                    return posted;
                });

                VersionInfo versionInfo = await VersionInfo.GetVersionInfo();

                // The body posted by GetVersionInfo must be a JSON object with username and
                // password fields.
                JObject login = JObject.Parse(await served);
                Assert.Equal("dorlevo", (string)login["username"]);
                Assert.Equal("vo-dict-2026", (string)login["password"]);
                Assert.Equal("7", versionInfo.Version);
                Assert.Equal("http://localhost:8085/database.zip", versionInfo.Url);
            }
        }
    }
}
