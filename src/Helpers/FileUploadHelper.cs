/*
 * Uploads a local image file to Azure blob storage and returns the blob's URL, or null when any
 * step throws. Credentials come from the STORAGE_ACCOUNT and STORAGE_ACCOUNT_KEY environment
 * variables, with fixed strings used when they are absent. The file goes into the "data" container
 * under a random lowercase GUID name that keeps the original extension.
 */
using System;
using System.IO;
using System.Net.Http.Headers;
using System.Net.Http;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using System.Threading.Tasks;

namespace TalvoLin.Droid.Helpers
{
    public class FileUploadHelper
    {
        public static async Task<string> UploadToBlob(string filePath)
        {
            try
            {
                // The settings STORAGE_ACCOUNT, STORAGE_ACCOUNT_KEY and STORAGE_BLOB_URL point the
                // upload at another storage account and host.
                var storageCredentials = new StorageCredentials(System.Environment.GetEnvironmentVariable("STORAGE_ACCOUNT") ?? "YOUR_STORAGE_ACCOUNT", System.Environment.GetEnvironmentVariable("STORAGE_ACCOUNT_KEY") ?? "YOUR_STORAGE_ACCOUNT_KEY");
                var blobUrl = System.Environment.GetEnvironmentVariable("STORAGE_BLOB_URL");
                // With no STORAGE_BLOB_URL, the account uses the default public endpoints over
                // HTTPS; with one, that URI becomes the blob endpoint and the other service
                // endpoints are left null.
                var storageAccount = blobUrl == null ? new CloudStorageAccount(storageCredentials, useHttps: true) : new CloudStorageAccount(storageCredentials, new Uri(blobUrl), null, null, null);
                var cloudBlobClient = storageAccount.CreateCloudBlobClient();

                SharedAccessAccountPolicy policy = new SharedAccessAccountPolicy()
                {
                    Services = SharedAccessAccountServices.Blob,
                    SharedAccessExpiryTime = DateTime.UtcNow.AddHours(8),
                    Permissions = SharedAccessAccountPermissions.Write,
                    ResourceTypes = SharedAccessAccountResourceTypes.Container
                };


                var blobContainer = cloudBlobClient.GetContainerReference("data");
                var extension = Path.GetExtension(filePath);
                // The original extension is kept after the GUID, so "Photo.PNG" becomes a name
                // such as "<guid>.png" once lowercased; a random name lets two uploads of the same
                // file never overwrite each other.
                var fileName = Guid.NewGuid() + extension;
                fileName = fileName.ToLower();
                var blob = blobContainer.GetBlockBlobReference(fileName);

                // A .png file, as signatures are saved, is tagged as PNG; any other as JPEG.
                blob.Properties.ContentType = extension.ToLower() == ".png" ? "image/png" : "image/jpeg";

                // FileMode.Open throws if the file does not exist, and the catch below turns that
                // into a null result.
                using (var fs = new FileStream(filePath, FileMode.Open))
                {
                    await blob.UploadFromStreamAsync(fs);
                }

                return blob.Uri.ToString();
               
            } catch (Exception ex)
            {
                // Every failure (missing file, bad credentials, network error) ends here, so
                // callers must test the result for null instead of catching.
                return null;
            }
        }
    }
}
