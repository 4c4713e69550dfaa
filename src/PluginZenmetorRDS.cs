/*
 * Builds batches of key-value store commands, signs them and posts them as one JSON array to a
 * REST endpoint read from XML. The commands cover sets, sorted sets and hashes, plus GET and INCR.
 * Each request object turns itself into a dictionary with a command, an operation id, the game id
 * and a key, then adds its own arguments. SendRequests numbers the requests, serializes the batch
 * and hands it to SendRequest, which attaches a nonce, a timestamp and a signature. The reply
 * array is matched back to the requests by operation id. One plugin instance, registered in the
 * constructor and returned by Get, supplies the game id and the base fields of every request.
 */
using System;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using JsonFx.Json;
using System.Collections.Generic;

using Zenmetor;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

public class PluginZenmetorRDS : PluginBase
{
    /// <summary>
    /// Base for one command in a batch: subclasses override GenerateRdsRequest to record the
    /// operation id and build the body, and PrepareKey to choose the key. The recorded operationId
    /// is what SendRequests uses to match each reply.
    /// </summary>
    public class BaseRequest
    {
        protected string rdsEventName;
        public int operationId;

        public BaseRequest(string eventName)
        {
            rdsEventName = eventName;
        }

        public virtual Dictionary<string, object> CreateBaseRDSRequest(string command, int operationSequence)
        {
            // Returns null when no plugin instance is registered; the subclasses that check for
            // null then return null as their whole body.
            return Get() != null ? Get().CreateBaseRDSRequest(command, PrepareKey(), operationSequence) : null;
        }

        public virtual string PrepareKey()
        {
            return rdsEventName;
        }

        public virtual object GenerateRdsRequest(int operationid)
        {
            // The base version only records the id and builds no body.
            operationId = operationid;
            return null;
        }
    }


    //From RDS Java Documentation
    // public Integer SADD(int opSequence, String key, Object/String... members)
    public class SADDRequest : BaseRequest
    {
        protected string[] members;
        protected long bucketId;

        public SADDRequest(string eventName, long bucketid)
            : base(eventName)
        {
            bucketId = bucketid;
            // The single member is the bucketed event key, stored in a set keyed by PrepareKey:
            // event "scores" with bucket 7 adds member "scores_7" to the set "scores_list".
            members = new string[] { BaseSortedSetRequest.GetKeyFor(eventName, bucketid) };
        }

        public override object GenerateRdsRequest(int operationid)
        {
            operationId = operationid;

            Dictionary<string, object> requestBody = CreateBaseRDSRequest("SADD", operationId);

            requestBody.Add("members", members);
            return requestBody;
        }

        public override string PrepareKey()
        {
            return rdsEventName + "_list";
        }

    }

    //From RDS Java Documentation
    // public Integer GET(int opSequence, String key)
    public class GETRequest : BaseRequest
    {
        public GETRequest(string eventName) : base(eventName) { }

        public override object GenerateRdsRequest(int operationid)
        {
            operationId = operationid;

            // Only the four base fields are sent; the key is the event name unchanged. INCRRequest
            // builds its body the same way.
            Dictionary<string, object> requestBody = CreateBaseRDSRequest("GET", operationId);

            return requestBody;
        }
    }

    //From RDS Java Documentation
    // public Integer INCR(int opSequence, String key)
    public class INCRRequest : BaseRequest
    {
        public INCRRequest(string eventName) : base(eventName) { }

        public override object GenerateRdsRequest(int operationid)
        {
            operationId = operationid;

            Dictionary<string, object> requestBody = CreateBaseRDSRequest("INCR", operationId);

            return requestBody;
        }
    }

    /// <summary>
    /// On success returnInfo is a Dictionary from each request to its reply data; on HTTP failure
    /// it is the int status code; on an unreadable reply it is -1.
    /// </summary>
    public delegate void RDSPluginZenmetorRDSCallback(bool success, object returnInfo);

    #region SortedSetRequest

    public class BaseSortedSetRequest : BaseRequest
    {
        protected long bucketId;
        protected string nick;

        public BaseSortedSetRequest(string eventName, string nickName, long bucketid) : base(eventName)
        {
            nick = nickName;
            bucketId = bucketid;
        }

        public static string GetKeyFor(string key, long bucketID)
        {
            // A bucket of -1 means no suffix: ("scores", -1) gives "scores" and ("scores", 7)
            // gives "scores_7".
            return key + (bucketID != -1 ? "_" + bucketID : string.Empty);
        }

        public override string PrepareKey()
        {
            return GetKeyFor(rdsEventName, bucketId);
        }
    }

    //From RDS Java Documentation
    // public Integer ZADD(int opSequence, String key, java.util.Map<String,Double/Object> members) thow RDSException
    public class ZSETRequest : BaseSortedSetRequest
    {
        protected double score;

        public ZSETRequest(string eventName, string nickName, long bucketid, double setScore)
            : base(eventName, nickName, bucketid)
        {
            score = setScore;
        }

        public override object GenerateRdsRequest(int operationid)
        {
            operationId = operationid;

            Dictionary<string, object> requestBody = CreateBaseRDSRequest("ZADD", operationId);

            if (requestBody == null)
                return null;

            Dictionary<string, object> members = new Dictionary<string, object>();
            // Sends a one-entry member map from nick to score: nick "p1" with score 120 becomes
            // members {"p1": 120}.
            members.Add(nick, score);
            requestBody.Add("members", members);

            return requestBody;
        }
    }

    /// <summary>
    /// Sends the same ZADD command as ZSETRequest, with the score fixed at 0.0.
    /// </summary>
    public class ZADDRequest : ZSETRequest
    {
        public ZADDRequest(string eventName, string nickName, long bucketid)
            : base(eventName, nickName, bucketid, 0.0)
        {
        }

    }

    //From RDS Java Documentation
    // public Integer ZREVRANK(int opSequence, String key, Object/String member) thows RDSException
    public class ZREVRANKRequest : BaseSortedSetRequest
    {
        public ZREVRANKRequest(string eventName, string nickName, long bucketid) : base(eventName, nickName, bucketid) { }

        public override object GenerateRdsRequest(int operationid)
        {
            operationId = operationid;

            Dictionary<string, object> requestBody = CreateBaseRDSRequest("ZREVRANK", operationId);
            // The nick is the member whose reverse rank is requested.
            requestBody.Add("member", nick);

            return requestBody;
        }
    }

    //From RDS Java Documentation
    // public List<ZSetTuple> ZREVRANGE(int opSequence, String key, long start,long stop, boolean withScores) throws RDSException
    public class ZREVRANGERequest : BaseSortedSetRequest
    {
        protected long startIdx;
        protected long stopIdx;

        public ZREVRANGERequest(string eventName, long bucketid, long start, long stop)
            : base(eventName, string.Empty, bucketid)
        {

            startIdx = start;
            stopIdx = stop;
        }

        public override object GenerateRdsRequest(int operationid)
        {
            operationId = operationid;

            Dictionary<string, object> requestBody = CreateBaseRDSRequest("ZREVRANGE", operationId);

            if (requestBody == null)
                return null;


            requestBody.Add("start", startIdx);
            requestBody.Add("stop", stopIdx);
            // The start and stop indices pass through unchanged, and withScores is sent as the
            // string "true" rather than a JSON boolean.
            requestBody.Add("withScores", "true");

            return requestBody;
        }
    }

    #endregion

    #region HashSetRequests

    public class BaseHashSetRequest : BaseRequest
    {
        protected string nick;

        public BaseHashSetRequest(string eventName, string nickName) : base(eventName)
        {
            nick = nickName;
        }

        public override string PrepareKey()
        {
            // Hash keys are prefixed with the plugin's game id, so game id "g1" and event
            // "profiles" give "g1_profiles". Get() is dereferenced directly, so a plugin instance
            // must exist before a hash request is built.
            return Get().GetGameId() + "_" + rdsEventName;
        }
    }

    //From RDS Java Documentation
    // public String HGET(int opSequence, String key, String field) throws RDSException
    public class HGET : BaseHashSetRequest
    {
        public HGET(string eventName, string nickName) : base(eventName, nickName) { }

        public override object GenerateRdsRequest(int operationid)
        {
            operationId = operationid;

            Dictionary<string, object> requestBody = CreateBaseRDSRequest("HGET", operationId);

            if (requestBody == null)
                return null;

            // The nick selects the field within the hash.
            requestBody.Add("field", nick);
            return requestBody;
        }
    }


    //From RDS Java Documentation
    // public Map<String,String> HGETALL(int opSequence, String key) throws RDSException
    public class HGETALL : BaseHashSetRequest
    {
        /// <summary>
        /// Passes an empty nick because HGETALL reads the whole hash and sends no field.
        /// </summary>
        public HGETALL(string eventName) : base(eventName, string.Empty) { }

        public override object GenerateRdsRequest(int operationid)
        {
            operationId = operationid;

            Dictionary<string, object> requestBody = CreateBaseRDSRequest("HGETALL", operationId);

            return requestBody;
        }
    }

    //From RDS Java Documentation
    // public int HSET(int opSequence, String key, String field, Object/String value) throws RDSException
    public class HSET : BaseHashSetRequest
    {
        private object playerInfoToSave;

        public HSET(string eventName, string nickName, object playerInfo) : base(eventName, nickName)
        {
            playerInfoToSave = playerInfo;
        }

        public override object GenerateRdsRequest(int operationid)
        {
            operationId = operationid;

            Dictionary<string, object> requestBody = CreateBaseRDSRequest("HSET", operationId);

            if (requestBody == null)
                return null;

            requestBody.Add("field", nick);
            // The value object goes into the body as given and is serialized with the rest of the
            // batch by JsonWriter.
            requestBody.Add("value", playerInfoToSave);
            return requestBody;
        }
    }

    //From RDS Java Documentation
    // public int HSETNX(int opSequence, String key, String field, Object/String value) throws RDSException
    public class HSETNX : HSET
    {
        public HSETNX(string eventName, string nickName, object playerInfo) : base(eventName, nickName, playerInfo) { }

        public override object GenerateRdsRequest(int operationid)
        {
            operationId = operationid;

            Dictionary<string, object> requestBody = base.GenerateRdsRequest(operationId) as Dictionary<string, object>;

            if (requestBody == null)
                return null;

            // Reuses the HSET body and only renames the command, so the key, field and value match
            // HSET exactly.
            requestBody["command"] = "HSETNX";

            return requestBody;
        }
    }
    #endregion

    /// <summary>
    /// Guards requestCount, which is changed both when a request is posted and inside its response
    /// callback.
    /// </summary>
    private UnityEngine.Object objLock = new UnityEngine.Object();

    /// <summary>
    /// Number of posted requests whose response callback has not run yet.
    /// </summary>
    private int requestCount = 0;

    private static PluginZenmetorRDS instance;

    private string m_baseUrl;

    private string m_apiPath;
    private string m_secret;
    private string m_gameId;
    private string m_userId;

    public PluginZenmetorRDS() : base(DebugLog.Type.Message, "ZenmetorRDS")
    {
        // Every request reaches the plugin through Get(), so this instance must be constructed
        // before any request is built.
        HdDebug.Assert(instance == null, "PluginZenmetorRDS already exists");
        instance = this;
    }

    static PluginZenmetorRDS()
    { }

    public void SendRequests(BaseRequest[] requests, RDSPluginZenmetorRDSCallback callback)
    {
        object[] requestObjs = new object[requests.Length];
        for (int i = 0; i < requests.Length; ++i)
        {
            // Operation ids are 1-based array positions, so three requests get 1, 2 and 3, and
            // each request stores its id for matching the reply.
            requestObjs[i] = requests[i].GenerateRdsRequest(i + 1);
        }

        string jsonContent = JsonWriter.Serialize(requestObjs);

        SendRequest(jsonContent, delegate(bool success, int statusCode, string result)
        {
            object returnInfo = null;

            if (success)
            {
                Dictionary<BaseRequest, object> returnObj = new Dictionary<BaseRequest, object>();

                returnInfo = returnObj;
                try
                {
                    // The reply must be a JSON array of objects, each carrying operationId and
                    // data.
                    Dictionary<string, object>[] resultObjs = JsonReader.Deserialize<Dictionary<string, object>[]>(result);

                    foreach (Dictionary<string, object> resultObj in resultObjs)
                    {
                        int operationId = Convert.ToInt32(resultObj["operationId"]);

                        // Linear search per result: a result whose id matches no request is
                        // dropped, and the first request with that id takes it.
                        foreach (BaseRequest newReq in requests)
                        {
                            if (newReq.operationId == operationId)
                            {
                                // Dictionary.Add throws if the reply repeats an operation id, and
                                // the catch then reports the whole batch as failed.
                                returnObj.Add(newReq, resultObj["data"]);
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    HdDebug.Warning(e.ToString());
                    // Any parse or lookup error reports failure with -1 and discards the results
                    // already collected.
                    success = false;
                    returnInfo = -1;
                }
            }
            else
            {
                // On transport failure the HTTP status code is returned instead of a dictionary.
                returnInfo = statusCode;
            }

            callback(success, returnInfo);
        });
    }

    public Dictionary<string, object> CreateBaseRDSRequest(string rdsCommand, string rdssKey, int operationId)
    {
        Dictionary<string, object> commandDict = new Dictionary<string, object>();
        commandDict.Add("command", rdsCommand);
        commandDict.Add("operationId", operationId);
        // These four fields are shared by every command, and subclasses add their own arguments
        // after them.
        commandDict.Add("gameId", m_gameId);
        commandDict.Add("key", rdssKey);

        return commandDict;
    }

    public string GetGameId()
    {
        return m_gameId;
    }

    #region SUPPORTING_FUNCTION

    #region Securty

    private string GetSignature(string method, string uri, string requestBody, string timestamp, string nonce)
    {
        // The signed text joins method, API path (without the base URL), body, timestamp and nonce
        // with no separators.
        string sign = method + uri + requestBody + timestamp + nonce;

        // encode secret
        UTF8Encoding encoder = new UTF8Encoding();
        // The secret is stored as base64 in the XML, and once decoded it must be 16, 24 or 32
        // bytes to serve as an AES key.
        byte[] bsecret = Convert.FromBase64String(m_secret);

        byte[] rawBytes = encoder.GetBytes(sign);
        byte[] bSign = EncryptAES(rawBytes, bsecret);

        SHA256Managed sha1 = new SHA256Managed();
        // The signature is the base64 of the SHA-256 hash of the AES output, not of the plain
        // text.
        byte[] hash = sha1.ComputeHash(bSign);
        string signature = Convert.ToBase64String(hash);

        return signature;
    }

    private byte[] EncryptAES(byte[] input, byte[] sessionKey)
    {
        IBlockCipher engine = new AesFastEngine();
        IBlockCipherPadding padding = new Pkcs7Padding();

        IBufferedCipher cipher = new PaddedBufferedBlockCipher(engine, padding);

        KeyParameter key = new KeyParameter(sessionKey, 0, sessionKey.Length);

        cipher.Init(true, key);

        // The size includes PKCS7 padding, which always adds at least one byte: 40 input bytes
        // give 48, and 32 give 48 as well because a whole padding block is added.
        byte[] output = new byte[cipher.GetOutputSize(input.Length)];

        int oLen = cipher.ProcessBytes(input, 0, input.Length, output, 0);
        // DoFinal writes the padded last block after the bytes ProcessBytes has already written,
        // starting at offset oLen.
        cipher.DoFinal(output, oLen);

        return output;
    }
    #endregion Securty

    #endregion SUPPORTING_FUNCTION

    private void SendRequest(string content, HdServerInterface.RestRequestFinishedDelegate callback)
    {
        string nonce = System.Guid.NewGuid().ToString();
        // Milliseconds since the Unix epoch, formatted with no decimals, so 1.5 seconds after the
        // epoch gives "1500".
        string timeStamp = ((Util.UnReliableUtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds).ToString("0");
        // The signature covers only the API path, while the POST goes to the base URL joined with
        // the path.
        string signature = GetSignature("POST", m_apiPath, content, timeStamp, nonce);
        HdDebug.Log(" RDS Request:\n" +
                            " url: " + m_baseUrl + "\n" +
                            " api path: " + m_apiPath + "\n" +
                            " content: " + content + "\n" +
                            " signature: " + signature + "\n" +
                            " timeStamp: " + timeStamp + "\n" +
                            " nonce: " + nonce);
        lock (objLock)
        {
            // Incremented before sending and decremented in the response callback, so the count
            // stays above zero while any reply is outstanding.
            requestCount++;
        }

        HdServerInterface.SendRestRequest("POST", m_baseUrl + m_apiPath, content, nonce, signature, timeStamp, delegate(bool success, int statusCode, string result)
        {
            lock (objLock)
            {
                requestCount--;
            }

            HdDebug.Log(" RDS Response:\n" +
                                " Success" + success.ToString() + "\n" +
                                " Result: " + result);

            // The count is decremented and the response logged even when no callback was given.
            if (callback != null)
            {
                callback(success, statusCode, result);
            }
        });
    }

    #region Static_MEMBERS
    // returns an instance of the PluginZenmetorRDS, which is instantiated upon startup 
    public static PluginZenmetorRDS Get()
    {
        return instance;
    }
    #endregion Static_MEMBERS

    ~PluginZenmetorRDS()
    {
        // Clears the static reference only if it still points to this object, so a newer instance
        // stays registered.
        if (instance == this)
        {
            instance = null;
        }
    }

    #region IPLUGIN_IMPLEMENTATION

    public override void Parse(XmlNode node)
    {
        base.Parse(node);

        m_baseUrl = HdXmlUtils.GetString(node, "rds_baseUrl");
        m_apiPath = HdXmlUtils.GetString(node, "rds_api_path");
        m_gameId = HdXmlUtils.GetString(node, "gameId");
        m_secret = HdXmlUtils.GetString(node, "secret");
        // The gameId read from XML is overwritten by a fixed identifier chosen by the build-type
        // check, and this value goes into every request body and hash key.
        if (AJavaTools.Properties.IsBuildAmazon())
        {
            m_gameId = "com.zenmetor.t5-amz";
        }
        else
        {
            m_gameId = "com.zenmetor.t5-and";
        }
    }

    public override void Initialize()
    {

    }

    /// <summary>
    /// Unlike the finalizer, this clears the static reference unconditionally; afterwards Get
    /// returns null and base requests build no body.
    /// </summary>
    public override void Destroy()
    {
        // Clear singleton instance
        instance = null;
    }

    public override void DebugPrint()
    {}


    #endregion IPLUGIN_IMPLEMENTATION
   
    public bool WaitingOnServerRequest()
    {
        // True while at least one posted request has not had its response callback run.
        return (requestCount > 0);
    }
}
