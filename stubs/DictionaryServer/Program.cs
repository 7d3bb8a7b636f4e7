// Stand-in for the dictionary server, for running DorleVo on this machine. It is not the real
// server: it answers the version request that VersionInfo posts, serves the database archive
// that InitializeDatabase downloads, built at start from dictionary.sql, and takes the reports
// that the Dictionary page's form sends. The address and login are the ones the shipped file.dat
// and DorleVo.exe.config hold.
using System.IO.Compression;
using System.Net;
using System.Text.Json;
using Microsoft.Data.Sqlite;

const string Prefix = "http://localhost:8085/";
const string Username = "dorlevo";
const string Password = "vo-dict-2026";

// Build the database from dictionary.sql; its user_version is the version this server offers.
string dbFile = Path.Combine(Path.GetTempPath(), "DictionaryServer-" + Environment.ProcessId + ".sqlite");
File.Delete(dbFile);
string version;
using (var connection = new SqliteConnection("Data Source=" + dbFile + ";Pooling=False"))
{
    connection.Open();
    var command = connection.CreateCommand();
    command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "dictionary.sql"));
    command.ExecuteNonQuery();
    command.CommandText = "PRAGMA user_version";
    version = Convert.ToString(command.ExecuteScalar());
}

// The archive holds the one entry FileManager.UnzipAsync extracts.
byte[] archive;
using (var buffer = new MemoryStream())
{
    using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create))
    {
        zip.CreateEntryFromFile(dbFile, "data.sqlite");
    }
    archive = buffer.ToArray();
}
File.Delete(dbFile);

var listener = new HttpListener();
listener.Prefixes.Add(Prefix);
listener.Start();
Console.WriteLine("Dictionary server on " + Prefix + ", database version " + version);

while (true)
{
    var context = listener.GetContext();
    var request = context.Request;
    var response = context.Response;
    byte[] body = Array.Empty<byte>();
    try
    {
        string path = request.Url.AbsolutePath;
        if (request.HttpMethod == "POST" && (path == "/index.php/api/v1/version" || path == "/index.php/api/v1/feedback"))
        {
            // Both requests carry the login beside their own fields.
            var fields = JsonSerializer.Deserialize<Dictionary<string, string>>(request.InputStream);
            if (fields.GetValueOrDefault("username") != Username || fields.GetValueOrDefault("password") != Password)
            {
                response.StatusCode = 401;
            }
            else if (path == "/index.php/api/v1/version")
            {
                response.ContentType = "application/json";
                body = JsonSerializer.SerializeToUtf8Bytes(new { Version = version, Url = Prefix + "database.zip" });
            }
            else
            {
                Console.WriteLine("Report received: name " + fields.GetValueOrDefault("name") + ", email " + fields.GetValueOrDefault("email")
                    + ", word " + fields.GetValueOrDefault("word") + ", comment " + fields.GetValueOrDefault("comment"));
                response.ContentType = "application/json";
                body = JsonSerializer.SerializeToUtf8Bytes(new { Received = true });
            }
        }
        else if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/database.zip")
        {
            response.ContentType = "application/zip";
            body = archive;
        }
        else
        {
            response.StatusCode = 404;
        }
    }
    catch (JsonException)
    {
        response.StatusCode = 400;
    }
    Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + " " + response.StatusCode);
    response.ContentLength64 = body.Length;
    response.OutputStream.Write(body);
    response.Close();
}
