// Stand-in for UnityEngine.Networking: real HTTP through HttpClient, which honours the standard
// proxy setting (http_proxy, or HttpClient.DefaultProxy).
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private readonly string mUrl;
        private Task mTask;
        private int mStatus;
        private volatile float mProgress;

        private UnityWebRequest(string url)
        {
            mUrl = url;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri);
        }

        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

        public bool isDone { get { return mTask != null && mTask.IsCompleted; } }

        public bool isNetworkError { get; private set; }

        public bool isHttpError { get { return mStatus >= 400; } }

        public float downloadProgress { get { return mProgress; } }

        public AsyncOperation SendWebRequest()
        {
            mTask = Run();
            return new AsyncOperation(mTask);
        }

        private async Task Run()
        {
            try
            {
                using HttpClient client = new HttpClient();
                using HttpResponseMessage response = await client.GetAsync(mUrl, HttpCompletionOption.ResponseHeadersRead);
                mStatus = (int)response.StatusCode;
                long length = response.Content.Headers.ContentLength ?? 0;
                using Stream body = await response.Content.ReadAsStreamAsync();
                using Stream sink = downloadHandler.Open();
                byte[] buffer = new byte[8192];
                long received = 0;
                int n;
                while ((n = await body.ReadAsync(buffer)) > 0)
                {
                    await sink.WriteAsync(buffer.AsMemory(0, n));
                    received += n;
                    if (length > 0)
                        mProgress = (float)received / length;
                }
                mProgress = 1;
            }
            catch (Exception)
            {
                isNetworkError = true;
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas Unity's aborts a request that is still
        /// running and frees its resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        private readonly MemoryStream mData = new MemoryStream();

        internal virtual Stream Open()
        {
            return mData;
        }

        public string text { get { return Encoding.UTF8.GetString(mData.ToArray()); } }
    }

    public class DownloadHandlerFile : DownloadHandler
    {
        private readonly string mPath;

        public DownloadHandlerFile(string path)
        {
            mPath = path;
        }

        internal override Stream Open()
        {
            return File.Create(mPath);
        }
    }
}
