/*
 * Wraps the RDS plugin's batched requests in leaderboard and nickname operations. Each public
 * method first adjusts the event name where needed, then calls a lower-level method. That method
 * builds one or more request objects, sends them together through the plugin manager, and turns
 * the plugin's per-request result dictionary into a rank, a list of rows, player info or a
 * ServerResult for the caller's callback. Leaderboard members are stored as nick, underscore and
 * device identifier, and are split back on the way out. Name-service entries are keyed by the
 * upper-cased nick. All results arrive asynchronously through callbacks.
 */
using JsonFx.Json;
using System.Collections.Generic;
using System;
using UnityEngine;

// Provide a wrapper API that can use RDSS as a backend for the leaderboards.
// 
// Player info (eg. perks etc) are stored in the "t5_names_list" hash
// in RDSS - the key is the nickname of the player, and the value is
// a JSON blob containing:
//  - "DevId" : the users device id
//  - "PlInfo" : the player info as JSON blob
//

public class RDSWrapper : Singleton<RDSWrapper>
{
    #region PUBLIC

    /// <summary>
    /// Callback shape shared by the lower-level methods: a success flag plus a payload whose type
    /// depends on the method, such as a boxed long rank, a list of name/score pairs, player info, a
    /// ServerResult, -1 after a parse exception, or the plugin's own failure value.
    /// </summary>
    public delegate void RDSWrapperCallback(bool success, object returnVal);

    /// <summary>
    /// success is declared as an alias of none, so both are 0. The remaining codes count up from
    /// there: failed 1, timeout 2, nickNameTaken 3, nickNameUnique 4 and nickReuseName 5.
    /// caughtException is -1, the same number the registration method yields when reading the reply
    /// throws.
    /// </summary>
    public enum ServerResult
    {
        caughtException = -1,
        none,
        success = none,
        failed,
        timeout,
        nickNameTaken,
        nickNameUnique,
        nickReuseName,
    }

    /// <summary>
    /// One leaderboard row as built by GetRange; Rank comes from the requested start index plus the
    /// row's position, not from the server reply.
    /// </summary>
    public class LeaderBoardPlayer
    {
        public LeaderBoardPlayer(long rank, string name, double score)
        {
            Rank = rank;
            Name = name;
            Score = score;
        }
        public long Rank;
        public string Name;
        public double Score;
    }

    /// <summary>
    /// Registers a nickname and reports a ServerResult. A brand-new name, or one already held by
    /// this device, is saved locally as the player's nickname and reported as none. A reused name
    /// also has its stored info overwritten with playerInfo. A name owned by another device comes
    /// back as nickNameTaken, and a failed request becomes caughtException.
    /// </summary>
    public void AttemptRegisterNickWithNameService(string proposedNick, object playerInfo, System.Action<bool, ServerResult> callback)
    {
        RegisterUniqueNameWithNameService(KEY_NAME_SERVICE, proposedNick, playerInfo,
            (bool success, object result) =>
            {
                // The double cast unboxes to int before converting to the enum, so it accepts both
                // a boxed ServerResult and the boxed -1 that RegisterUniqueNameWithNameService
                // yields when reading the reply throws; that -1 becomes caughtException.
                ServerResult serverResult = (ServerResult)(int)result;
                if (success)
                {
                    if (serverResult == ServerResult.nickNameUnique || serverResult == ServerResult.nickReuseName)
                    {
                        Main.Instance.PlayerInfo.stats.SetGlobalAssaultNickName(proposedNick);
                        Main.Instance.PlayerInfo.Save();
                        // SetPlayerInfo is given a null callback here, so the outcome of the
                        // overwrite is never reported to the caller.
                        if (serverResult == ServerResult.nickReuseName)
                        {
                            // Update the member that was saved on the server
                            SetPlayerInfo(proposedNick, playerInfo, null);
                        }
                        // Both success codes collapse to none, so a caller sees none for a usable
                        // name and nickNameTaken for a name owned by another device.
                        serverResult = ServerResult.none;
                    }
                }
                else
                {
                    serverResult = ServerResult.caughtException;
                }

                if (callback != null)
                {
                    callback(success, serverResult);
                }
            });
    }

    /// <summary>
    /// Adds the nick to the event bucket. The plugin's payload is dropped and the int passed to the
    /// callback is always 0; only the bool carries the outcome.
    /// </summary>
    public void RegisterNameWithEvent(string eventName, long bucketId, string nick, System.Action<bool, int> callback)
    {
        // The same suffixing as every other event call here, so flagged players are added to a
        // separate event key.
        string formattedEventName = ValidateEventName(eventName);

        AddUserInEvent(formattedEventName, bucketId, nick,
            (bool nameSuccess, object obj) =>
            {
                if (callback != null)
                {
                    callback(nameSuccess, 0);
                }
            }
        );
    }

    /// <summary>
    /// Looks up the nick's rank in the bucket. The caller gets -1 unless the request succeeded.
    /// </summary>
    public void GetRank(string eventName, long bucketId, string nick, System.Action<bool, long> callback)
    {
        string formattedEventName = ValidateEventName(eventName);

        GetRankInEvent(formattedEventName, bucketId, nick,
            (bool success, object retVal) =>
            {
                long rank = -1;
                if (success)
                {
                    // On success GetRankInEvent passes a long. It can already be Int64.MinValue if
                    // GetLongFromObject could not convert the server reply.
                    rank = System.Convert.ToInt64(retVal);
                }

                if (callback != null)
                {
                    callback(success, rank);
                }
            });
    }

    /// <summary>
    /// Fetches rows start through end and numbers them from start. For example, start 10 with three
    /// returned entries gives ranks 10, 11 and 12.
    /// </summary>
    public void GetRange(string eventName, long bucketId, long start, long end, System.Action<bool, List<LeaderBoardPlayer>> callback)
    {
        string formattedEventName = ValidateEventName(eventName);

        GetRangeFromEvent(formattedEventName, bucketId, start, end,
            (bool success, object retVal) =>
            {
                // A failed request still passes this empty list rather than null.
                List<LeaderBoardPlayer> retList = new List<LeaderBoardPlayer>(10);
                if (success)
                {
                    // On success GetRangeFromEvent passes its list of name/score pairs, with the
                    // device part already stripped from each name.
                    List<KeyValuePair<string, double>> ranges = retVal as List<KeyValuePair<string, double>>;
                    for (int i = 0; i < ranges.Count; i++)
                    {
                        KeyValuePair<string, double> pair = ranges[i];
                        retList.Add(new LeaderBoardPlayer(start + i, pair.Key, pair.Value));
                    }
                }

                if (callback != null)
                {
                    callback(success, retList);
                }
            });
    }

    /// <summary>
    /// Reads from the fixed name-service hash; the payload is the stored player info, or the
    /// failure value.
    /// </summary>
    public void GetPlayerInfo(string proposedNick, RDSWrapperCallback callback)
    {
        GetPlayerInfo(KEY_NAME_SERVICE, proposedNick, callback);
    }

    /// <summary>
    /// Reads every entry of the fixed name-service hash; the payload maps each stored nickname to
    /// its player info.
    /// </summary>
    public void GetAllPlayerInfo(RDSWrapperCallback callback)
    {
        GetAllPlayerInfo(KEY_NAME_SERVICE, callback);
    }

    /// <summary>
    /// Overwrites the stored entry for the nick and reduces the outcome to a bool for an optional
    /// callback.
    /// </summary>
    public void SetPlayerInfo(string proposedNick, object playerInfo, System.Action<bool> callback)
    {
        SetPlayerInfo(KEY_NAME_SERVICE, proposedNick, playerInfo, (bool success, object retVal) =>
        {
            if (callback != null)
            {
                callback(success);
            }
        });
    }

    /// <summary>
    /// The ServerResult passed back is none in both branches; only the bool tells failure apart.
    /// </summary>
    public void SetScore(string eventName, long bucketId, string nick, double score, System.Action<bool, ServerResult> callback = null)
    {
        string formattedEventName = ValidateEventName(eventName);

        SetScoreOfUserInEvent(formattedEventName, bucketId, nick, score,
            (bool success, object retVal) =>
            {
                if (callback != null)
                {
                    if (success)
                        callback(true, ServerResult.none);
                    else
                        callback(false, ServerResult.none);
                }
            });
    }

    #endregion

    #region PRIVATE

    /// <summary>
    /// Hash key holding one JSON entry per upper-cased nickname; the next two constants are the
    /// field names inside that JSON.
    /// </summary>
    const string KEY_NAME_SERVICE = "t5_names_list";
    const string KEY_DEV_ID = "DevId";
    const string KEY_PLAYER_IFNO = "PlInfo";

    /// <summary>
    /// Never rejects a name. It returns eventName unchanged, or with "_cheat" appended when the
    /// device is jailbroken or the attribute manager flags a cheater. For example, "weekly" becomes
    /// "weekly_cheat", so flagged players are read and written on a separate event key.
    /// </summary>
    string ValidateEventName(string eventName)
    {
        bool cheatDetected = false;

        if (Integrity.IsJailbroken())
        {
            cheatDetected = true;
        }

        if (Singleton<PluginManager>.Instance.AttributeManager.IsCheater())
        {
            cheatDetected = true;
        }

        return eventName + (cheatDetected ? "_cheat" : string.Empty);
    }

    /// <summary>
    /// Converts a reply value to long. If conversion throws, it logs the exception and returns
    /// Int64.MinValue instead, so callers' own catch blocks never see a conversion failure. A null
    /// obj yields 0.
    /// </summary>
    long GetLongFromObject(object obj)
    {
        long retVal = Int64.MinValue;
        try
        {
            retVal = (long)System.Convert.ToInt64(obj);

        }
        catch (Exception e)
        {
            HdDebug.Warning(e.ToString());
        }

        return retVal;
    }

    /// <summary>
    /// Builds the member name used in every leaderboard request, so the same nick on two devices
    /// becomes two separate members.
    /// </summary>
    string HashNick(string nick)
    {
        return nick + "_" + SystemInfo.deviceUniqueIdentifier;
    }
    /// <summary>
    /// Keeps only the text before the first underscore. For example, "ACE_1234" becomes "ACE".
    /// </summary>
    string UnhashNick(string hashNick)
    {
        return hashNick.Split('_')[0];
    }

    /// <summary>
    /// Sends one increment on eventId and maps the counter to a 1-based bucket id. With
    /// maxUsersPerBucket 50, counter values 0 to 49 give bucket 1 and 50 to 99 give bucket 2. The
    /// callback is invoked without a null check, so it must be supplied.
    /// </summary>
    public void RegisterWithEvent(string eventId, long maxUsersPerBucket, System.Action<bool, long, int> callback)
    {
        PluginZenmetorRDS.INCRRequest incrReq = new PluginZenmetorRDS.INCRRequest(eventId);
        PluginZenmetorRDS.BaseRequest[] requests = new PluginZenmetorRDS.BaseRequest[] { incrReq };

        Singleton<PluginManager>.Instance.ZenmetorRDS.SendRequests(requests,
            (bool success, object result) =>
            {
                long retVal = -1L;
                int rdsPluginRetVal = 0;

                if (success)
                {
                    // The plugin keys its results by request object, so each reply is looked up
                    // with the same instance that was sent.
                    Dictionary<PluginZenmetorRDS.BaseRequest, object> dict = result as Dictionary<PluginZenmetorRDS.BaseRequest, object>;

                    try
                    {
                        long incrVal = GetLongFromObject(dict[incrReq]);
                        // A maxUsersPerBucket of 0 throws a divide-by-zero here, which the catch
                        // turns into false, bucket -1 and plugin value -1.
                        retVal = (incrVal / maxUsersPerBucket) + 1;
                    }
                    catch (Exception e)
                    {
                        HdDebug.Warning(e.ToString());
                        success = false;
                        rdsPluginRetVal = -1;
                    }
                }
                else
                {

                    // On a failed request the third callback argument carries the plugin's failure
                    // value converted to int, while the bucket stays -1.
                    rdsPluginRetVal = Convert.ToInt32(result);
                }


                callback(success, retVal, rdsPluginRetVal);
            });
    }

    /// <summary>
    /// Looks up the hashed nick's rank in the bucket. A parse exception gives false and -1. A
    /// failed request passes the plugin's failure value in the rank slot.
    /// </summary>
    public void GetRankInEvent(string eventId, long bucketId, string nickName, RDSWrapperCallback callback)
    {
        PluginZenmetorRDS.ZREVRANKRequest rankReq = new PluginZenmetorRDS.ZREVRANKRequest(eventId, HashNick(nickName), bucketId);
        PluginZenmetorRDS.BaseRequest[] requests = new PluginZenmetorRDS.BaseRequest[] { rankReq };

        Singleton<PluginManager>.Instance.ZenmetorRDS.SendRequests(requests,
            (bool success, object result) =>
            {
                long rank = -1L;
                if (success)
                {
                    Dictionary<PluginZenmetorRDS.BaseRequest, object> dict = result as Dictionary<PluginZenmetorRDS.BaseRequest, object>;
                    try
                    {
                        rank = GetLongFromObject(dict[rankReq]);
                    }
                    catch (Exception e)
                    {
                        HdDebug.Warning(e.ToString());
                        success = false;
                        rank = -1;
                    }
                }
                else
                {
                    // The failure payload is converted to Int32 and then widened to long, so it
                    // reaches the callback in place of a rank, alongside false.
                    rank = Convert.ToInt32(result);
                }


                callback(success, rank);
            });
    }

    /// <summary>
    /// Requests entries start through stop from the bucket. Each returned element's "member" and
    /// "score" fields are turned into an unhashed name and a double, in the order the server
    /// returned them.
    /// </summary>
    public void GetRangeFromEvent(string eventId, long bucketId, long start, long stop, RDSWrapperCallback callback)
    {
        PluginZenmetorRDS.ZREVRANGERequest rangeReq = new PluginZenmetorRDS.ZREVRANGERequest(eventId, bucketId, start, stop);
        PluginZenmetorRDS.BaseRequest[] requests = new PluginZenmetorRDS.BaseRequest[] { rangeReq };

        Singleton<PluginManager>.Instance.ZenmetorRDS.SendRequests(requests,
            (bool success, object result) =>
            {
                List<KeyValuePair<string, double>> retList = new List<KeyValuePair<string, double>>();
                // retObj starts out as the list, so a reply with no elements still yields an empty
                // list. After a parse exception it is replaced by -1, paired with false.
                object retObj = retList;

                if (success)
                {
                    Dictionary<PluginZenmetorRDS.BaseRequest, object> dict = result as Dictionary<PluginZenmetorRDS.BaseRequest, object>;
                    try
                    {
                        // If the reply is not an array of dictionaries, the as-cast gives null and
                        // the foreach throws, which lands in the catch.
                        Dictionary<string, object>[] ranks = dict[rangeReq] as Dictionary<string, object>[];
                        foreach (Dictionary<string, object> element in ranks) // Loop through List with foreach.
                        {
                            // A missing "member" or "score" key throws here, and pairs already
                            // added before it are discarded in favour of -1.
                            retList.Add(new KeyValuePair<string, double>(UnhashNick(System.Convert.ToString(element["member"])), System.Convert.ToDouble(element["score"])));
                        }
                    }
                    catch (Exception e)
                    {
                        HdDebug.Warning(e.ToString());
                        success = false;
                        retObj = -1;
                    }
                }
                else
                {
                    retObj = result;
                }

                callback(success, retObj);
            }
        );
    }

    /// <summary>
    /// Adds the hashed nick and the bucket in one batch. The payload is null on success and the
    /// plugin's failure value otherwise; the individual replies are not read.
    /// </summary>
    public void AddUserInEvent(string eventId, long bucketId, string nickName, RDSWrapperCallback callback)
    {
        PluginZenmetorRDS.ZADDRequest addReq = new PluginZenmetorRDS.ZADDRequest(eventId, HashNick(nickName), bucketId);
        PluginZenmetorRDS.SADDRequest saddReq = new PluginZenmetorRDS.SADDRequest(eventId, bucketId);
        PluginZenmetorRDS.BaseRequest[] requests = new PluginZenmetorRDS.BaseRequest[] { addReq, saddReq };

        Singleton<PluginManager>.Instance.ZenmetorRDS.SendRequests(requests,
            (bool success, object result) =>
            {
                {
                    object retVal = null;
                    if (success)
                    {
                    }
                    else
                    {

                        retVal = result;
                    }


                    callback(success, retVal);
                }
            });
    }

    /// <summary>
    /// Same result handling as AddUserInEvent, with a single request carrying the hashed nick,
    /// bucket and score.
    /// </summary>
    public void SetScoreOfUserInEvent(string eventId, long bucketId, string nickName, double score, RDSWrapperCallback callback)
    {
        PluginZenmetorRDS.ZSETRequest addReq = new PluginZenmetorRDS.ZSETRequest(eventId, HashNick(nickName), bucketId, score);
        PluginZenmetorRDS.BaseRequest[] requests = new PluginZenmetorRDS.BaseRequest[] { addReq };

        Singleton<PluginManager>.Instance.ZenmetorRDS.SendRequests(requests,
            (bool success, object result) =>
            {
                {
                    object retVal = null;
                    if (success)
                    {
                    }
                    else
                    {

                        retVal = result;
                    }


                    callback(success, retVal);
                }
            });
    }

    /// <summary>
    /// Batches the score write with a rank lookup for the same hashed nick. Only the rank reply is
    /// read, so the score write's own reply does not affect success.
    /// </summary>
    public void SetScoreAndGetRankOfUserInEvent(string eventId, long bucketId, string nickName, double score, RDSWrapperCallback callback)
    {
        string hashedNick = HashNick(nickName);
        PluginZenmetorRDS.ZSETRequest addReq = new PluginZenmetorRDS.ZSETRequest(eventId, hashedNick, bucketId, score);
        PluginZenmetorRDS.ZREVRANKRequest rankReq = new PluginZenmetorRDS.ZREVRANKRequest(eventId, hashedNick, bucketId);
        PluginZenmetorRDS.BaseRequest[] requests = new PluginZenmetorRDS.BaseRequest[] { addReq, rankReq };

        Singleton<PluginManager>.Instance.ZenmetorRDS.SendRequests(requests,
            (bool success, object result) =>
            {
                long rank = -1L;
                if (success)
                {
                    Dictionary<PluginZenmetorRDS.BaseRequest, object> dict = result as Dictionary<PluginZenmetorRDS.BaseRequest, object>;
                    try
                    {
                        rank = GetLongFromObject(dict[rankReq]);
                    }
                    catch (Exception e)
                    {
                        HdDebug.Warning(e.ToString());
                        success = false;
                        rank = -1;
                    }
                }
                else
                {
                    // Unlike GetRankInEvent, the failure value here is converted with ToInt64.
                    rank = Convert.ToInt64(result);
                }


                callback(success, rank);
            });

    }

    /// <summary>
    /// Sends a set-if-absent for the upper-cased nick, followed by a read of the same field. A
    /// reply of 1 to the first request means this call created the entry (nickNameUnique).
    /// Otherwise the stored JSON is parsed, and a matching DevId means this device already owns the
    /// name (nickReuseName). Any other owner leaves the default nickNameTaken.
    /// </summary>
    public void RegisterUniqueNameWithNameService(string rdssKey, string nickName, object playerInfo, RDSWrapperCallback callback)
    {
        // Upper-casing makes "ace" and "Ace" the same field, matching GetPlayerInfo and
        // SetPlayerInfo.
        nickName = nickName.ToUpper();
        Dictionary<string, object> serializeDict = new Dictionary<string, object>();
        serializeDict.Add(KEY_DEV_ID, SystemInfo.deviceUniqueIdentifier);
        serializeDict.Add(KEY_PLAYER_IFNO, playerInfo);
        // This device's identifier is stored next to the player info so that later registrations
        // can compare owners.
        string jsonString = JsonWriter.Serialize(serializeDict);

        PluginZenmetorRDS.HSETNX setnxReq = new PluginZenmetorRDS.HSETNX(rdssKey, nickName, jsonString);
        PluginZenmetorRDS.HGET getReq = new PluginZenmetorRDS.HGET(rdssKey, nickName);
        PluginZenmetorRDS.BaseRequest[] requests = new PluginZenmetorRDS.BaseRequest[] { setnxReq, getReq };

        Singleton<PluginManager>.Instance.ZenmetorRDS.SendRequests(requests,
            (bool success, object result) =>
            {
                object retVal = ServerResult.nickNameTaken;
                if (success)
                {
                    Dictionary<PluginZenmetorRDS.BaseRequest, object> dict = result as Dictionary<PluginZenmetorRDS.BaseRequest, object>;
                    try
                    {
                        if (System.Convert.ToInt32(dict[setnxReq]) == 1)
                        {
                            retVal = ServerResult.nickNameUnique;
                        }
                        else
                        {
                            Dictionary<string, object> retDict = JsonReader.Deserialize<Dictionary<string, object>>(dict[getReq] as string);
                            if (System.Convert.ToString(retDict[KEY_DEV_ID]) == SystemInfo.deviceUniqueIdentifier)
                            {
                                retVal = ServerResult.nickReuseName;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        HdDebug.Warning(e.ToString());
                        // The value is -1 rather than a ServerResult, and success stays true;
                        // AttemptRegisterNickWithNameService casts it to caughtException.
                        retVal = -1;
                    }

                }
                else
                {
                    // On a failed request the plugin's failure value is passed through unchanged.
                    retVal = result;
                }

                callback(success, retVal);
            }
        );
    }

    /// <summary>
    /// Reads the JSON stored for the upper-cased nick and returns only its KEY_PLAYER_IFNO part. A
    /// reply that cannot be parsed, or that lacks that field, ends in the catch with false and -1.
    /// </summary>
    public void GetPlayerInfo(string rdssKey, string nickName, RDSWrapperCallback callback)
    {
        nickName = nickName.ToUpper();

        PluginZenmetorRDS.HGET getReq = new PluginZenmetorRDS.HGET(rdssKey, nickName);
        PluginZenmetorRDS.BaseRequest[] requests = new PluginZenmetorRDS.BaseRequest[] { getReq };

        Singleton<PluginManager>.Instance.ZenmetorRDS.SendRequests(requests,
            (bool success, object result) =>
            {
                object retVal = null;
                if (success)
                {
                    Dictionary<PluginZenmetorRDS.BaseRequest, object> dict = result as Dictionary<PluginZenmetorRDS.BaseRequest, object>;
                    try
                    {
                        Dictionary<string, object> retDict = JsonReader.Deserialize<Dictionary<string, object>>(dict[getReq] as string);
                        retVal = retDict[KEY_PLAYER_IFNO];
                    }
                    catch (Exception e)
                    {
                        HdDebug.Warning(e.ToString());
                        success = false;
                        retVal = -1;
                    }

                }
                else
                {
                    retVal = result;
                }

                callback(success, retVal);
            }
        );
    }

    /// <summary>
    /// Overwrites the entry outright with this device's identifier and playerInfo, unlike the
    /// set-if-absent used in registration. The callback always gets a null payload.
    /// </summary>
    void SetPlayerInfo(string rdssKey, string nickName, object playerInfo, RDSWrapperCallback callback)
    {
        nickName = nickName.ToUpper();

        Dictionary<string, object> serializeDict = new Dictionary<string, object>();
        serializeDict.Add(KEY_DEV_ID, SystemInfo.deviceUniqueIdentifier);
        serializeDict.Add(KEY_PLAYER_IFNO, playerInfo);
        string jsonString = JsonWriter.Serialize(serializeDict);

        PluginZenmetorRDS.HSET setReq = new PluginZenmetorRDS.HSET(rdssKey, nickName, jsonString);

        PluginZenmetorRDS.BaseRequest[] requests = new PluginZenmetorRDS.BaseRequest[] { setReq };

        Singleton<PluginManager>.Instance.ZenmetorRDS.SendRequests(requests,
            (bool success, object result) =>
            {
                if (success)
                {
                    Dictionary<PluginZenmetorRDS.BaseRequest, object> dict = result as Dictionary<PluginZenmetorRDS.BaseRequest, object>;
                    try
                    {
                        success |= System.Convert.ToInt32(dict[setReq]) == 1;
                    }
                    catch (Exception e)
                    {
                        HdDebug.Warning(e.ToString());
                        success = false;
                    }

                }


                callback(success, null);
            });
    }

    /// <summary>
    /// Reads the whole hash and builds a map from each stored nickname to the player-info part of
    /// its JSON. A single unparsable entry fails the whole call with false and -1.
    /// </summary>
    void GetAllPlayerInfo(string rdssKey, RDSWrapperCallback callback)
    {
        PluginZenmetorRDS.HGETALL getReq = new PluginZenmetorRDS.HGETALL(rdssKey);
        PluginZenmetorRDS.BaseRequest[] requests = new PluginZenmetorRDS.BaseRequest[] { getReq };

        Singleton<PluginManager>.Instance.ZenmetorRDS.SendRequests(requests,
            (bool success, object result) =>
            {
                object retVal = null;
                if (success)
                {
                    Dictionary<PluginZenmetorRDS.BaseRequest, object> dict = result as Dictionary<PluginZenmetorRDS.BaseRequest, object>;
                    try
                    {
                        Dictionary<string, object> infoDict = new Dictionary<string, object>();
                        foreach (KeyValuePair<string, object> entry in dict[getReq] as Dictionary<string, object>)
                        {
                            Dictionary<string, object> retDict = JsonReader.Deserialize<Dictionary<string, object>>(entry.Value as string);
                            infoDict.Add(entry.Key, retDict[KEY_PLAYER_IFNO]);
                        }
                        retVal = infoDict;
                    }
                    catch (Exception e)
                    {
                        HdDebug.Warning(e.ToString());
                        success = false;
                        retVal = -1;
                    }

                }
                else
                {
                    retVal = result;
                }

                callback(success, retVal);
            }
        );
    }

    #endregion
}
