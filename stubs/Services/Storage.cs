// Starts blob storage for the sync: the served npm package azurite (installed by `npm install` at the
// project's root) on loopback, with its development account, and the app's container "data" open for
// reading by URL as the pictures are viewed.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;

namespace TalvoLin.Stubs
{
    public static class Storage
    {
        const string Account = "devstoreaccount1";
        // azurite's published development key.
        const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        public static void Start(int port = 10000)
        {
            if (!Listening(port))
            {
                var dir = AppContext.BaseDirectory;
                while (dir != null && !File.Exists(Path.Combine(dir, "node_modules/.bin/azurite-blob"))) dir = Path.GetDirectoryName(dir);
                if (dir == null) return;
                var azurite = Process.Start(new ProcessStartInfo(Path.Combine(dir, "node_modules/.bin/azurite-blob"),
                    $"--silent --inMemoryPersistence --skipApiVersionCheck --blobHost 127.0.0.1 --blobPort {port}") { RedirectStandardOutput = true });
                AppDomain.CurrentDomain.ProcessExit += (s, e) => azurite.Kill();
                for (int i = 0; i < 100 && !Listening(port); i++) Thread.Sleep(100);
            }
            var url = $"http://127.0.0.1:{port}/{Account}";
            var account = new CloudStorageAccount(new StorageCredentials(Account, Key), new Uri(url), null, null, null);
            var container = account.CreateCloudBlobClient().GetContainerReference("data");
            container.CreateIfNotExistsAsync(BlobContainerPublicAccessType.Blob, null, null).Wait();
            Environment.SetEnvironmentVariable("STORAGE_ACCOUNT", Account);
            Environment.SetEnvironmentVariable("STORAGE_ACCOUNT_KEY", Key);
            Environment.SetEnvironmentVariable("STORAGE_BLOB_URL", url);
        }

        static bool Listening(int port)
        {
            try { using var c = new TcpClient("127.0.0.1", port); return true; } catch { return false; }
        }
    }
}
