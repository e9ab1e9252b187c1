// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest and its handlers, WWWForm) and the obsolete WWW:
// real HTTP through HttpClient. A server on this machine (the game-server stand-in) is trusted with its own certificate.
// Also Unity IAP (UnityEngine.Purchasing: the codeless store listener, which answers unpaid, and its purchase button) and the video player.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// SendWebRequest returns before anything is sent. result, responseCode, error and the
    /// handler's data stay unset until a callback posted to PlayerLoop copies them in and completes
    /// the operation.
    /// </summary>
    public abstract class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
        internal bool Validate(byte[] data) => ValidateCertificate(data);
        public void Dispose() { }
    }
    public abstract class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
        public bool isDone { get; internal set; }
        public string error { get; internal set; }
        public void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler { }
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string m_url;
        public DownloadHandlerAudioClip(string url, AudioType type) { m_url = url; }
        /// <summary>
        /// The clip has only a name taken from the URL and no audio decoded from the downloaded
        /// data, unlike Unity.
        /// </summary>
        public AudioClip audioClip => new AudioClip { name = System.IO.Path.GetFileNameWithoutExtension(m_url) };
        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
    }
    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }

    public class UnityWebRequestAsyncOperation : AsyncOperation { public UnityWebRequest webRequest { get; internal set; } }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        readonly Dictionary<string, string> m_headers = new Dictionary<string, string>();
        public string url { get; set; }
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public CertificateHandler certificateHandler { get; set; }
        public int timeout { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler d, UploadHandler u) { this.url = url; this.method = method; downloadHandler = d; uploadHandler = u; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        public static UnityWebRequest Post(string uri, WWWForm form)
            => new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer(), uploadHandler = new UploadHandlerRaw(form.data) { contentType = "application/x-www-form-urlencoded" } };
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var f = new WWWForm(); foreach (var kv in formFields) f.AddField(kv.Key, kv.Value);
            return Post(uri, f);
        }
        public static UnityWebRequest Post(string uri, string postData, string contentType)
            => new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer(), uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData)) { contentType = contentType } };

        public void SetRequestHeader(string name, string value) => m_headers[name] = value;
        public void Dispose() { }

        bool Trust(System.Security.Cryptography.X509Certificates.X509Certificate2 cert, System.Net.Security.SslPolicyErrors errors)
        {
            if (certificateHandler != null) return certificateHandler.Validate(cert.RawData);
            var host = new Uri(url).Host;
            return errors == System.Net.Security.SslPolicyErrors.None || host == "localhost" || host == "127.0.0.1";
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            if (downloadHandler == null) downloadHandler = new DownloadHandlerBuffer();
            Task.Run(async () =>
            {
                byte[] body = null; long code = 0; string err = null; Result res;
                try
                {
                    if (url.StartsWith("file://"))
                    {
                        body = System.IO.File.ReadAllBytes(new Uri(url).LocalPath); code = 200; res = Result.Success;
                    }
                    else
                    {
                        using var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => Trust(c, e) };
                        // A timeout of 0 means 100 seconds here, while in Unity 0 means no
                        // timeout.
                        using var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(timeout > 0 ? timeout : 100) };
                        var msg = new HttpRequestMessage(new HttpMethod(method), url);
                        if (uploadHandler != null)
                        {
                            msg.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                            string ct = m_headers.TryGetValue("Content-Type", out var h) ? h : uploadHandler.contentType ?? "application/octet-stream";
                            msg.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
                        }
                        foreach (var kv in m_headers.Where(k => k.Key != "Content-Type")) msg.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                        using var resp = await client.SendAsync(msg);
                        code = (long)resp.StatusCode;
                        body = await resp.Content.ReadAsByteArrayAsync();
                        res = resp.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                        if (!resp.IsSuccessStatusCode) err = $"HTTP/1.1 {code} {resp.ReasonPhrase}";
                    }
                }
                catch (Exception e) { res = Result.ConnectionError; err = e.InnerException?.Message ?? e.Message; }
                PlayerLoop.Post(() =>
                {
                    responseCode = code; result = res; error = err; isDone = true;
                    if (downloadHandler != null) { downloadHandler.data = body; downloadHandler.isDone = true; }
                    op.Complete();
                });
            });
            return op;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
            => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> m_fields = new List<string>();
        public void AddField(string name, string value) => m_fields.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value ?? ""));
        public void AddField(string name, int value) => AddField(name, value.ToString());
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", m_fields));
    }

    /// The obsolete WWW: fetches its URL at once and keeps the answer or the error.
    [Obsolete]
    public class WWW : CustomYieldInstruction, IDisposable
    {
        /// <summary>
        /// Blocks until the download ends or 5 seconds pass, so isDone is always true; Unity's WWW
        /// downloads in the background.
        /// </summary>
        public WWW(string url)
        {
            this.url = url;
            try
            {
                using var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                bytes = client.GetByteArrayAsync(url).GetAwaiter().GetResult();
            }
            catch (Exception e) { error = e.Message; }
        }
        public string url { get; }
        public string error { get; }
        public byte[] bytes { get; }
        public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
        public bool isDone => true;
        public override bool keepWaiting => false;
        public void Dispose() { }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }
    /// Stand-in for Unity Analytics (legacy): nothing is sent.
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string name) => AnalyticsResult.Ok;
        public static AnalyticsResult CustomEvent(string name, IDictionary<string, object> data) => AnalyticsResult.Ok;
    }
}

namespace Unity.Services.Analytics
{
    /// Stand-in for the Unity Analytics service.
    public class AnalyticsService
    {
        public static AnalyticsService Instance { get; } = new AnalyticsService();
        /// <summary>
        /// A new user ID is made on each run here, while Unity's service keeps the same ID for the
        /// installation across sessions.
        /// </summary>
        readonly string m_user = Guid.NewGuid().ToString("N");
        public string SessionID { get; } = Guid.NewGuid().ToString("N");
        public string GetAnalyticsUserID() => m_user;
    }
}

namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public class ProductDefinition { public string id { get; } public ProductDefinition(string id) { this.id = id; } }
    /// A store product as the store reports it. This stand-in's store never has a receipt: nothing is paid.
    public class Product
    {
        internal Product(string id) { definition = new ProductDefinition(id); }
        public ProductDefinition definition { get; }
        public bool hasReceipt => false;
        public string receipt => null;
        public string transactionID => null;
    }
    public class ProductCollection
    {
        /// <summary>
        /// Any ID, known or not, gives a product here, where Unity returns null for an ID the store
        /// does not have; all is always empty.
        /// </summary>
        public Product WithID(string id) => new Product(id);
        public Product[] all => new Product[0];
    }
    public interface IStoreController { ProductCollection products { get; } void InitiatePurchase(string productId); }
    public interface IExtensionProvider { }
    /// Stand-in for Unity IAP's codeless listener: a store that answers unpaid.
    public class CodelessIAPStoreListener
    {
        class Store : IStoreController
        {
            public ProductCollection products { get; } = new ProductCollection();
            public void InitiatePurchase(string productId) { Debug.Log("Purchase unavailable: " + productId); }
        }
        public static CodelessIAPStoreListener Instance { get; } = new CodelessIAPStoreListener();
        public IStoreController StoreController { get; } = new Store();
    }
    /// Stand-in for Unity IAP's codeless purchase button, on a Button: a click asks the store for the product;
    /// the store stand-in answers unpaid, so only the failed event fires.
    public class IAPButton : MonoBehaviour
    {
        public string productId;
        public Events.UnityEvent<Product> onPurchaseComplete = new Events.UnityEvent<Product>();
        public Events.UnityEvent<Product, PurchaseFailureReason> onPurchaseFailed = new Events.UnityEvent<Product, PurchaseFailureReason>();
        void Start() => GetComponent<UI.Button>().onClick.AddListener(PurchaseProduct);
        void PurchaseProduct()
        {
            var store = CodelessIAPStoreListener.Instance.StoreController;
            store.InitiatePurchase(productId);
            onPurchaseFailed.Invoke(store.products.WithID(productId), PurchaseFailureReason.PurchasingUnavailable);
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object { public double length { get; set; } = 1; }
    public enum VideoSource { VideoClip, Url }
    /// Stand-in for the video player: it plays nothing, but a clip "ends" after its length.
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler prepareCompleted, started;
        public VideoClip clip { get; set; }
        public string url { get; set; }
        public VideoSource source { get; set; }
        public bool playOnAwake { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double time { get; set; }
        public double length => clip?.length ?? 0;
        /// <summary>
        /// Prepare finishes at once and raises prepareCompleted before returning, where Unity
        /// prepares in the background and raises it later.
        /// </summary>
        public void Prepare() { isPrepared = true; prepareCompleted?.Invoke(this); }
        public void Play() { isPlaying = true; started?.Invoke(this); }
        public void Stop() => isPlaying = false;
    }
}
