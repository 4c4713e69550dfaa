using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Zenmetor.Plugins.AInAppPurchase;

/// <summary>
/// Static-only helper; the private constructor keeps it from being instantiated.
/// </summary>
public class AIAPValidator
{
    private AIAPValidator()
    {
    }

    /// <summary>
    /// Coroutine that posts the receipt to the validation service and then calls cb exactly once.
    /// Success needs the keys "success" and "productId", with "success" and "isValid" both equal to
    /// true.
    /// </summary>
    static public IEnumerator Validate(Receipt receipt, Callback cb)
    {
        // Body is a JSON string literal: base64 of the UTF-8 receipt data in quotes. Base64 has no
        // quotes or backslashes, so no escaping is needed.
        string body = string.Format("\"{0}\"", Convert.ToBase64String(Encoding.UTF8.GetBytes(receipt.Data)));
        string gvsUrl = string.Empty;
        
        if (!Debug.isDebugBuild)
        {
            gvsUrl = "https://validation-prod.example";
        }
        else
        {
            gvsUrl = "http://validation-dev.example:8020";
        }
        // The store plug-in's settings may point the validation service elsewhere.
        if (!string.IsNullOrEmpty(Singleton<PluginManager>.Instance.Iap.GVSUrl))
        {
            gvsUrl = Singleton<PluginManager>.Instance.Iap.GVSUrl;
        }
        
        string url = string.Format("{0}/service/v1/iap/validate/googleplay?gameId=" + AJavaTools.GameInfo.GetPackageName(), gvsUrl);
        // The token goes into the query string, so it is URL-escaped.
        url += string.Format("&{0}={1}", "uniqueRequestId", WWW.EscapeURL(receipt.Token));
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");

        // Passing post data makes WWW send a POST.
        WWW www = new WWW(url, GetBytes(body), headers);
        yield return www;

        bool success = false;
        string  errorInfo = null;
        if (!string.IsNullOrEmpty(www.error))
        {
			Debug.LogError("IAP Validate Error:: " + www.error);
            errorInfo = www.error;
        }
        else
        {
            try
            {
                // Set up front so that any response lacking the expected keys reports the raw
                // text.
                errorInfo = "Incorrect json response: " + www.text;
                // A body that is not a JSON object gives null here, so ContainsKey throws and the
                // catch below records it.
                var response = MiniJSON.jsonDecode(www.text) as Hashtable;
                if (response.ContainsKey("success") && response.ContainsKey("productId"))
                {
                    object ret = response["success"];
                    object pid = response["productId"];
                    // Comparing via ToString().ToLower() accepts both a JSON boolean true and the
                    // string "true".
                    if (ret != null && ret.ToString().ToLower() == "true")
                    {
                        if (response.ContainsKey("isValid"))
                        {
                            object valid = response["isValid"];
                            if (valid != null && valid.ToString().ToLower() == "true")
                            {
                                success = true;
                            }
                        }
                    }
                    else
                    {
                        if (response.ContainsKey("errorCode") && response.ContainsKey("errorDescription"))
                        {
                            object errCode = response["errorCode"];
                            object errDesc = response["errorDescription"];
                            Debug.LogError("IAP Validate Error: " + pid + ", " + errCode + ", " + errDesc);
                            errorInfo = errCode + ", " + errDesc;
                        }

                    }
                }
            }
            catch(Exception e)
            {
                Debug.LogError("IAP Validate Error:: " + e.ToString());
                errorInfo = e.ToString();
            }
        }

        cb(receipt, success, errorInfo);
    }

    /// <summary>
    /// Copies the raw UTF-16 chars, two bytes per char, so "ab" becomes 4 bytes.
    /// </summary>
    static byte[] GetBytes(string str)
    {
        byte[] bytes = new byte[str.Length * sizeof(char)];
        System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
        return bytes;
    }


    public delegate void Callback(Receipt receipt, bool success, string error);
}
