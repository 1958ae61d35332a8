// Stand-in for UnityEngine.Networking.UnityWebRequest and UnityEngine.Diagnostics (Unity engine):
// a request reads a local file (file:// URI or plain path) when it is sent; ForceCrash throws.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    /// <summary>Done at once: the file was read when the request was sent.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public UnityWebRequest(string url) { this.url = url; }
        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public bool isDone { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                var path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
                if (downloadHandler != null) downloadHandler.data = File.ReadAllBytes(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is UriFormatException)
            {
                error = e.Message;
            }
            isDone = true;
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            op.finish();
            return op;
        }

        public void Dispose() { }
    }
}

namespace UnityEngine.Diagnostics
{
    public enum ForcedCrashCategory { AccessViolation, FatalError, Abort, PureVirtualFunction }

    public static class Utils
    {
        /// <summary>No process crash here: throws, so the host sees the fatal error.</summary>
        public static void ForceCrash(ForcedCrashCategory crashCategory) =>
            throw new InvalidOperationException("ForceCrash: " + crashCategory);
    }
}
