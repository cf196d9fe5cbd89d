/*
 * Checks the online toy database updater end to end against a small HTTP server on loopback.
 * Server answers /index.json with the MD5 of its current Db bytes and a link to /toys.db, serves
 * those bytes there and counts each download; MakeDb builds the single-row SQLite file it serves.
 * RunUpdater puts the updater component on a new object and pumps frames until the object is gone.
 * The constructor deletes the cache file first, so each test starts without a cached database and
 * judges the outcome by the cache file, the download count and the log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.Data.Sqlite;
using Toys;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class OnlineToyDatabaseTests : BleScene, IToyEventReceiver
    {
        /// <summary>
        /// Toy types delivered to OnToyRead while this test is subscribed, in arrival order; each
        /// read is marked consumed.
        /// </summary>
        readonly System.Collections.Generic.List<ToyType> scanned = new System.Collections.Generic.List<ToyType>();
        public string ReceiverName { get { return "test"; } }
        public void OnToyRead(ToyEventData toy, out bool consume) { scanned.Add(toy.type); consume = true; }

        /// <summary>Serves index.json and toys.db on loopback and counts the database downloads.</summary>
        class Server : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly string Url;
            public byte[] Db;
            public int Downloads;

            public Server()
            {
                // Binding port 0 lets the system pick a free loopback port; the probe is stopped
                // at once so HttpListener can take that same port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                // HttpListener prefixes must end with a slash; the same base also builds the
                // toys.db link and the tests' URLs.
                Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            void Serve()
            {
                try
                {
                    while (true)
                    {
                        // GetContext blocks until a request arrives; once Dispose closes the
                        // listener it throws, and the empty catch ends the loop and the thread.
                        HttpListenerContext c = listener.GetContext();
                        byte[] body = new byte[0];
                        // Db is read at request time, so the value set by an object initializer
                        // after construction is what gets hashed; Convert.ToHexString gives
                        // uppercase hex.
                        if (c.Request.Url.AbsolutePath == "/index.json")
                            body = System.Text.Encoding.UTF8.GetBytes("{\"md5\":\"" + Convert.ToHexString(MD5.HashData(Db)) + "\",\"url\":\"" + Url + "toys.db\"}");
                        else if (c.Request.Url.AbsolutePath == "/toys.db") { body = Db; Interlocked.Increment(ref Downloads); }
                        else c.Response.StatusCode = 404;
                        c.Response.OutputStream.Write(body, 0, body.Length);
                        c.Response.Close();
                    }
                }
                catch (Exception) { }
            }

            public void Dispose() { listener.Close(); }
        }

        /// <summary>
        /// Reads the updater's private static cache location so tests can seed, delete and compare
        /// the cached file.
        /// </summary>
        readonly string cachePath = (string)typeof(OnlineToyDatabase).GetField("cachePath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Writes a one-row toy table (code as the Code32ToString text, type as its integer) to a
        /// temp file and returns the bytes; Pooling=False lets the connection release the file so
        /// it can be read and deleted.
        /// </summary>
        static byte[] MakeDb(uint code, ToyType type)
        {
            string file = Path.GetTempFileName();
            using (var db = new SqliteConnection("Data Source=" + file + ";Pooling=False"))
            {
                db.Open();
                SqliteCommand cmd = db.CreateCommand();
                cmd.CommandText = "CREATE TABLE toy (code TEXT, toy_type INTEGER); INSERT INTO toy VALUES ($code, $type);";
                cmd.Parameters.AddWithValue("$code", Toys.ToyDatabase.Code32ToString(code, true));
                cmd.Parameters.AddWithValue("$type", (int)type);
                cmd.ExecuteNonQuery();
            }
            byte[] bytes = File.ReadAllBytes(file);
            File.Delete(file);
            return bytes;
        }

        /// <summary>Runs the updater as a scene holds it until it has reported and removed itself.</summary>
        void RunUpdater(string indexUrl)
        {
            GameObject go = new GameObject("ToyDatabaseOnlineUpdater");
            Set(go.AddComponent<ToyDatabaseOnlineUpdater>(), "indexUrl", indexUrl);
            Stopwatch clock = Stopwatch.StartNew();
            // Destroyed Unity objects compare equal to null, so the loop ends once the updater
            // removes its object, or after ten seconds of real time.
            while (go != null && clock.Elapsed < TimeSpan.FromSeconds(10)) { Frames(1); Thread.Sleep(5); }
            Assert.True(go == null, "updater did not finish");
        }

        public OnlineToyDatabaseTests() { if (File.Exists(cachePath)) File.Delete(cachePath); }

        [Fact]
        public void ChangedDatabaseIsDownloadedAndItsToyRecognised()
        {
            using (var server = new Server { Db = MakeDb(0x00000A01, ToyType.PUNK) })
            {
                RunUpdater(server.Url + "index.json");
                Assert.Equal(1, server.Downloads);
                Assert.Equal(server.Db, File.ReadAllBytes(cachePath));
                Assert.Contains("Successfully updated the toy code database.", Log);
                // RenroFen starts only after the update, and the typed scan is expected to resolve
                // to PUNK, the type stored in the served database.
                Start(RuntimePlatform.LinuxPlayer);
                ToyEventManager.SubscribeReadEvents(this);
                Type("08FF0104010A004001");
                ToyEventManager.UnsubscribeReadEvents(this);
                Assert.Equal(new[] { ToyType.PUNK }, scanned);
            }
        }

        [Fact]
        public void MatchingHashDownloadsNothing()
        {
            using (var server = new Server { Db = MakeDb(0x00000A02, ToyType.MIMI) })
            {
                // Seeding the cache with the served bytes makes the local hash equal the MD5 in
                // the index.
                File.WriteAllBytes(cachePath, server.Db);
                RunUpdater(server.Url + "index.json");
                Assert.Equal(0, server.Downloads);
                Assert.Contains("The online toy database is up to date.", Log);
                Assert.Contains("The toy code database is already up to date.", Log);
            }
        }

        [Fact]
        public void UnreachableOrMissingIndexIsReported()
        {
            string url;
            using (var server = new Server { Db = new byte[0] })
            {
                // The URL is kept so the second run targets the same port after the server is
                // disposed and nothing listens there.
                url = server.Url;
                RunUpdater(url + "missing.json");
                Assert.Contains("Failed to download toy code database update: 404 Not Found", Log);
            }
            RunUpdater(url + "index.json");
            // One failure line for the 404 and one for the closed port; no cache file is written
            // in either case.
            Assert.Equal(2, Log.FindAll(l => l.StartsWith("Failed to download toy code database update: ")).Count);
            Assert.False(File.Exists(cachePath));
        }
    }
}
