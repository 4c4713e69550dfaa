/*
 * Keeps two per-player attribute values from a signed REST service, a hard-currency gift amount
 * and a yes/no flag, and lets the player claim the gift. Each server call is a two-step flow
 * driven by m_state: first an unsigned GET of the server time, then a request signed with that
 * timestamp, a fresh nonce and the configured secret. Callbacks move the state forward and
 * re-enter the public method that started the flow, so the second request is sent from inside the
 * first callback. A flow can only start from Idle, and calls made while another flow is running do
 * nothing.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

public class PluginAttributeManager : PluginBase
{
    // States.

    private enum State
    {
        /// <summary>
        /// The only state from which a new flow can start; failures and finished requests return
        /// here.
        /// </summary>
        Idle,
        /// <summary>
        /// The three BasicAttributes states are, in order: timestamp requested, timestamp received,
        /// and signed attribute GET in flight.
        /// </summary>
        BasicAttributesGettingTimestamp,
        BasicAttributesGotTimestamp,
        BasicAttributesGettingAttributes,
        /// <summary>
        /// The ClaimHC states follow the same order, with a signed DELETE of the gift attribute as
        /// the second request.
        /// </summary>
        ClaimHCGettingTimestamp,
        ClaimHCGotTimestamp,
        ClaimHCDeletingAttribute,
        ClaimHCDeletedAttribute,
    }

    // Urls,

    private const string GameUrl = "/sas/v1/game/";
    /// <summary>
    /// Unsigned GET whose response body is stored whole as m_timestamp.
    /// </summary>
    private const string ServerTimeUrl = "/sas/v1/serverTime";

    // Attributes.

    private const string CCHCAttributeId = "cchc";
    /// <summary>
    /// Both ids are keys in the response's "attributes" object and names in the request query.
    /// </summary>
    private const string CCCHAttributeId = "ccch";

    /// <summary>
    /// Built into every request URL; the signed path leaves this prefix out.
    /// </summary>
    private string m_baseUrl;
    /// <summary>
    /// Base64 text decoded into the AES key in GetSignature, so it must decode to 16, 24 or 32
    /// bytes.
    /// </summary>
    private string m_secret;
    private string m_gameId;
    /// <summary>
    /// Set from the device's unique identifier in Initialize and placed in the player path of each
    /// signed request.
    /// </summary>
    private string m_userId;

    // State for requests.

    private State m_state = State.Idle;

    // Attributes.
    private int m_cchc = 0;
    /// <summary>
    /// Set by OnBasicAttributeRequestFinish; a missing key leaves the previous value in place.
    /// </summary>
    private bool m_ccch = false;
    /// <summary>
    /// Holds the server time from the latest successful fetch; it is used both in the signature and
    /// as a request argument.
    /// </summary>
    private string m_timestamp = null;

    public PluginAttributeManager() : base(DebugLog.Type.Message, "AttributeManager")
    {
    }

    ~PluginAttributeManager()
    {
    }

    public override void Parse(XmlNode node)
    {
        base.Parse(node);

        m_baseUrl = HdXmlUtils.GetString(node, "stage_baseUrl", null);
        m_secret = HdXmlUtils.GetString(node, "stage_secret", null);
        m_baseUrl = HdXmlUtils.GetString(node, "prod_baseUrl", null);
        m_secret = HdXmlUtils.GetString(node, "prod_secret", null);

        if (AJavaTools.Properties.IsBuildAmazon())
        {
            m_gameId = "com.example.t5-amz";
        }
        else
        {
            m_gameId = "com.example.t5-and";
        }
    }

    public override void Initialize()
    {
        if (!Enabled)
        {
            return;
        }

        // The user id comes from the device, so it stays the same across sessions on that device.
        m_userId = UnityEngine.SystemInfo.deviceUniqueIdentifier;
        AddMessage(string.Format("userId:{0}", m_userId));

        CheckForBasicAttributes();

        AddMessage(string.Format("Initialized, check for attributes."));
        AddMessage(string.Format("User Id: {0}", m_userId));
    }

    public override void DebugPrint()
    {
        if (!Enabled)
        {
            return;
        }
    }

    public override void Update(float deltaTime)
    {
        if (!Enabled)
        {
            return;
        }
    }

    /// <summary>
    /// The GotTimestamp states are left out because they last only inside OnTimestampRequestFinish,
    /// until the next request is sent.
    /// </summary>
    public bool WaitingOnServerRequest()
    {
        return m_state == State.BasicAttributesGettingTimestamp ||
               m_state == State.BasicAttributesGettingAttributes ||
               m_state == State.ClaimHCGettingTimestamp ||
               m_state == State.ClaimHCDeletingAttribute;
    }

    public override void ApplicationEnteredForeground()
    {
        AddMessage("Entered foreground, check for attributes.");
        AddMessage(string.Format("User Id: {0}", m_userId));
        CheckForBasicAttributes();
    }

    /// <summary>
    /// The first call from Idle fetches the time; OnTimestampRequestFinish calls this again in
    /// BasicAttributesGotTimestamp to send the signed request. In any other state the call is
    /// ignored.
    /// </summary>
    public void CheckForBasicAttributes()
    {
        if (m_state == State.Idle)
        {
            string url = m_baseUrl + ServerTimeUrl;
            HdServerInterface.SendRestRequest("GET", url, string.Empty, OnTimestampRequestFinish);
            m_state = State.BasicAttributesGettingTimestamp;
        }
        else if (m_state == State.BasicAttributesGotTimestamp)
        {
            // The signed path has no base URL and no query, so the server must check the signature
            // against the path alone.
            string uri = GameUrl + m_gameId + "/player/" + m_userId + "/attribute";
            // %2C is a URL-encoded comma, so both attribute ids are asked for in one request.
            string query = "?attributes=cchc%2Cccch";
            string url = m_baseUrl + uri + query;
            // A new GUID per request gives each signature a different nonce, even when it reuses
            // the same timestamp.
            string nonce = Guid.NewGuid().ToString();
            string signature = GetSignature("GET", uri, string.Empty, m_timestamp, nonce);
            HdServerInterface.SendRestRequest("GET", url, string.Empty, nonce, signature, m_timestamp, OnBasicAttributeRequestFinish);
            m_state = State.BasicAttributesGettingAttributes;
        }
    }

    public bool IsHCAvailable()
    {
        return m_cchc > 0;
    }

    public void ClaimHC()
    {
        // With a zero or negative amount no request is made, including the re-entry from the
        // timestamp callback.
        if (!IsHCAvailable())
        {
            return;
        }

        if (m_state == State.Idle)
        {
            string url = m_baseUrl + ServerTimeUrl;
            HdServerInterface.SendRestRequest("GET", url, string.Empty, OnTimestampRequestFinish);
            m_state = State.ClaimHCGettingTimestamp;
        }
        else if (m_state == State.ClaimHCGotTimestamp)
        {
            string uri = GameUrl + m_gameId + "/player/" + m_userId + "/attribute";
            string query = "?attributes=cchc";
            string url = m_baseUrl + uri + query;
            string nonce = Guid.NewGuid().ToString();
            // Signed with "DELETE", so the method string must match the one sent.
            string signature = GetSignature("DELETE", uri, string.Empty, m_timestamp, nonce);
            HdServerInterface.SendRestRequest("DELETE", url, string.Empty, nonce, signature, m_timestamp, OnHCAttributeDeleteFinish);
            m_state = State.ClaimHCDeletingAttribute;
        }
    }

    public bool IsCheater()
    {
        return m_ccch;
    }

    private void OnTimestampRequestFinish(bool success, int statusCode, string result)
    {
        AddMessage(string.Format("OnTimestampRequestFinish success:{0} statusCode:{1} result:{2}", success, statusCode, result));

        // Any failure resets to Idle, so either flow can be started again by a later call.
        if (success && statusCode == 200)
        {
            // The timestamp is stored before re-entry, because the re-entered method signs with
            // it.
            m_timestamp = result;

            if (m_state == State.BasicAttributesGettingTimestamp)
            {
                m_state = State.BasicAttributesGotTimestamp;
                // The state is changed first so the re-entered call takes its second branch rather
                // than fetching the time again.
                CheckForBasicAttributes();
            }
            else if (m_state == State.ClaimHCGettingTimestamp)
            {
                m_state = State.ClaimHCGotTimestamp;
                ClaimHC();
            }
        }
        else
        {
            m_state = State.Idle;
        }
    }

    private void OnBasicAttributeRequestFinish(bool success, int statusCode, string result)
    {
        AddMessage(string.Format("OnBasicAttributeRequestFinish success:{0} statusCode:{1} result:{2}", success, statusCode, result));

        if (success && statusCode == 200)
        {
            // The top-level object must decode to a Hashtable; otherwise the attribute values stay
            // as they were.
            Hashtable response = MiniJSON.jsonDecode(result) as Hashtable;
            if (response != null)
            {
                object attributesObject = response["attributes"];
                if (attributesObject != null)
                {
                    // Re-encoding and then decoding the "attributes" value yields it as a
                    // Hashtable to index by id.
                    string attributesJson = MiniJSON.jsonEncode(attributesObject);
                    if (attributesJson != null)
                    {
                        Hashtable attributes = MiniJSON.jsonDecode(attributesJson) as Hashtable;
                        if (attributes != null)
                        {
                            // Values must be JSON strings; a bare JSON number fails the string
                            // cast and is skipped. For example "cchc":"50" gives m_cchc = 50.
                            string value = attributes[CCHCAttributeId] as string;
                            if (value != null)
                            {
                                m_cchc = int.Parse(value);
                            }

                            value = attributes[CCCHAttributeId] as string;
                            if (value != null)
                            {
                                // Compared case-insensitively: "yes" or "Yes" gives true, and any
                                // other string gives false.
                                m_ccch = value.ToUpper().Equals("YES");
                            }

                            AddMessage(string.Format("cchc:{0} ccch:{1}", m_cchc, m_ccch));
                        }
                    }
                }
            }
        }

        // Reset runs on success and failure alike, but only when this flow is still the one in
        // progress.
        if (m_state == State.BasicAttributesGettingAttributes)
        {
            m_state = State.Idle;
        }
    }

    private void OnHCAttributeDeleteFinish(bool success, int statusCode, string result)
    {
        AddMessage(string.Format("OnHCAttributeDeleteFinish success:{0} statusCode:{1} result:{2}", success, statusCode, result));

        // Only a 204 response counts as a successful delete and grants the currency.
        if (success && statusCode == 204)
        {
            Main.Instance.PlayerInfo.stats.EarnMoney("hard", m_cchc, "CustomerCare", "Gift");
            AddMessage(string.Format("Received gift:{0} HC", m_cchc));

            // The popup text is formatted from m_cchc, so it must be built before the amount is
            // cleared.
            InfoPopup popup = InfoPopup.Open();
            popup.Init(Singleton<HdLocalizationManager>.Instance.Localize("customer_care_gift_title"),
                       Singleton<HdLocalizationManager>.Instance.LocalizeFormat("customer_care_gift_text", UIUtil.FormatHcCurrencyString(m_cchc, true)));
            popup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"));

            // Clearing the amount makes IsHCAvailable false, which blocks a second claim; the save
            // then persists the granted currency.
            m_cchc = 0;
            Main.Instance.PlayerInfo.SaveImmediate();
        }

        if (m_state == State.ClaimHCDeletingAttribute)
        {
            m_state = State.Idle;
        }
    }

    /// <summary>
    /// Concatenates method, path, body, timestamp and nonce with no separators, encrypts the UTF-8
    /// bytes with AES under the decoded secret, hashes the ciphertext with SHA-256 and returns it
    /// Base64-encoded. The result is 44 characters for any input.
    /// </summary>
    private string GetSignature(string method, string uri, string requestBody, string timestamp, string nonce)
    {
        string message = method + uri + requestBody + timestamp + nonce;
        UTF8Encoding encoding = new UTF8Encoding();
        byte[] key = Convert.FromBase64String(m_secret);
        byte[] messageBytes = encoding.GetBytes(message);
        byte[] encrypted = EncryptAES(messageBytes, key);
        SHA256Managed sha = new SHA256Managed();
        byte[] hash = sha.ComputeHash(encrypted);
        string signature = Convert.ToBase64String(hash);
        return signature;
    }

    private byte[] EncryptAES(byte[] input, byte[] sessionKey)
    {
        // The engine is wrapped directly with padding and no chaining mode, so each 16-byte block
        // is encrypted on its own.
        IBlockCipher engine = new AesFastEngine();
        IBlockCipherPadding padding = new Pkcs7Padding();
        IBufferedCipher cipher = new PaddedBufferedBlockCipher(engine, padding);
        KeyParameter keyParameter = new KeyParameter(sessionKey, 0, sessionKey.Length);
        cipher.Init(true, keyParameter);
        // PKCS#7 always adds padding: 20 input bytes give 32 output bytes, and exactly 16 give 32.
        byte[] output = new byte[cipher.GetOutputSize(input.Length)];
        int length = cipher.ProcessBytes(input, 0, input.Length, output, 0);
        cipher.DoFinal(output, length);
        return output;
    }
}
