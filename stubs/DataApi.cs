// Stand-in for Velretra.Data.Api: the upload server can't be had, so uploads are stored as files in a
// local folder and answered with a file:// URL; device info is computed from the id.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Velretra.Data.Api
{
    public class DeviceResult
    {
        public string VelretraId { get; set; }
    }

    public class UploadResponse
    {
        public string Url { get; set; }
    }

    public interface IApiClient
    {
        Task<DeviceResult> FetchDeviceInfo(string velretraId, bool useIeProxyConfig);
        Task<UploadResponse> Upload(Stream content, string fileName, bool isTeams, Action<long> onProgress, CancellationToken cancellationToken);
    }

    public class ApiClient : IApiClient
    {
        private const int ChunkSize = 64 * 1024;
        private readonly string _uploadFolder;

        public ApiClient(string uploadFolder = null)
        {
            _uploadFolder = uploadFolder
                ?? Environment.GetEnvironmentVariable("VELRETRA_UPLOAD_FOLDER")
                ?? Path.Combine(Path.GetTempPath(), "VelretraUploads");
        }

        public Task<DeviceResult> FetchDeviceInfo(string velretraId, bool useIeProxyConfig)
        {
            if (string.IsNullOrWhiteSpace(velretraId))
            {
                throw new ArgumentException("The Velretra id is blank.", nameof(velretraId));
            }
            return Task.FromResult(new DeviceResult { VelretraId = velretraId });
        }

        public async Task<UploadResponse> Upload(Stream content, string fileName, bool isTeams, Action<long> onProgress, CancellationToken cancellationToken)
        {
            var folder = isTeams ? Path.Combine(_uploadFolder, "teams") : _uploadFolder;
            Directory.CreateDirectory(folder);
            var storedPath = Path.Combine(folder, Guid.NewGuid().ToString("N") + Path.GetExtension(fileName));
            try
            {
                using (var output = File.Create(storedPath))
                {
                    var buffer = new byte[ChunkSize];
                    long written = 0;
                    while (true)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var read = await content.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                        if (read == 0)
                        {
                            break;
                        }
                        await output.WriteAsync(buffer, 0, read, cancellationToken);
                        written += read;
                        onProgress(written);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                File.Delete(storedPath);
                throw;
            }
            return new UploadResponse { Url = new Uri(storedPath).AbsoluteUri };
        }
    }
}
