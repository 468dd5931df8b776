/*
 * Wraps the Parse backend for the game: it initialises the client and push subscription, signs
 * users up and in, binds each account to this device's unique identifier, stores the player's city
 * save in a "PlayerData" object, and calls named cloud functions. Nearly every call has the same
 * shape: work starts on a Loom background thread, a Parse task is continued with ContinueWith, and
 * the outcome goes back to the main thread through Loom.DispatchToMainThread, where the caller's
 * success or failure callback runs if it is not null. Failures are reduced to one message string
 * by CorrectException. State is shared through static fields: the cached player record and its id,
 * the pending credentials and callbacks of a sign-up or login, and the purchase retry counter.
 * Init must run before anything else, and most methods return silently when no user is signed in.
 */
using System;
using System.Collections.Generic;
using Frankfort.Threading;
using Newtonsoft.Json;
using Parse;
using System.Linq.Expressions;
using System.Threading.Tasks;
using UnityEngine;

public class ParseHelper
{
    /// <summary>
    /// Holds the credentials between TryToSignUp or TryToLogIn and the private SingUp or LogIn,
    /// which read them on a background thread.
    /// </summary>
    private static string userName;
    private static string password;
    /// <summary>
    /// Object id of the user's PlayerData record, read from the user's "DataCode" field by SyncData
    /// and GetPlayerData. SendData treats a null or empty value as "record created here" and then
    /// writes the new id back to the user.
    /// </summary>
    private static string playerDataID = string.Empty;

    /// <summary>
    /// Cached PlayerData record, filled by SyncData or GetPlayerData and reused by SendData and
    /// GetLeagueType. LogOut resets it to null.
    /// </summary>
    private static ParseObject playerData;

    /// <summary>
    /// Returns the cached record, or null when none has been loaded or created since the last
    /// LogOut.
    /// </summary>
    public static ParseObject GetPlayerData()
    {
        if (playerData != null)
            return playerData;
        return null;
    }

    #region Init

    /// <summary>
    /// Creates a GameObject that carries the Parse initialise behaviour and a PushBehaviour,
    /// configures the client from GameManager values, then enables revocable sessions and
    /// subscribes to a push channel. Every other method here goes through ParseClient or ParseUser,
    /// so this must run first.
    /// </summary>
    public static void Init()
    {
        ParseInitializeBehaviour parseBehaviour = new GameObject("ParseInitializeBehaviour").AddComponent<ParseInitializeBehaviour>();
        parseBehaviour.applicationID = GameManager.instance.applicationID;
        parseBehaviour.dotnetKey = GameManager.instance.dotNetKey;

        parseBehaviour.gameObject.AddComponent<PushBehaviour>();
        // The same dotNetKey is given both to the behaviour and to the client configuration as
        // WindowsKey.
        ParseClient.Initialize(new ParseClient.Configuration
        {
            Server = GameManager.instance.serverAddress,
            WindowsKey = GameManager.instance.dotNetKey,
            ApplicationId = GameManager.instance.applicationID

        });
        // The tasks returned by this line and the next are not awaited, so both finish in the
        // background and their failures are not reported.
        ParseUser.EnableRevocableSessionAsync();

        // The channel name is the string form of the target market value.
        ParsePush.SubscribeAsync(GameManager.instance._targetMarket.ToString());
    }

    /// <summary>
    /// Stores the push ids and app version on the signed-in user and starts a save without waiting
    /// for it; when nobody is signed in it does nothing. An email already on the account is also
    /// passed to OneSignal.
    /// </summary>
    public static void SetPushInfo(string userID, string pushToken)
    {
        if (ParseUser.CurrentUser == null)
            return;
        // if user exists set email
        if (!string.IsNullOrEmpty(ParseUser.CurrentUser.Email))
        {
            OneSignal.SetEmail(ParseUser.CurrentUser.Email);
        }

        // These values land on the user record itself, so they are saved with the next successful
        // user save even if this one fails.
        ParseUser.CurrentUser["oneSignalID"] = userID;
        ParseUser.CurrentUser["pushToken"] = pushToken;
        ParseUser.CurrentUser["appVersion"] = GameManager.instance.appVersion;
        ParseUser.CurrentUser.SaveAsync();

    }

    #endregion

    #region User Managment

    /// <summary>
    /// Refreshes the signed-in user from the server and checks its stored "UDID" against this
    /// device's identifier. onSucceed gets the fetched user on a match. onFailed(true) means the
    /// account is bound to another device, and the user is then logged out; onFailed(false) means
    /// the fetch failed or no UDID is stored. With no signed-in user neither callback runs.
    /// </summary>
    public static void UpdateUser(Action<ParseUser> onSucceed, Action<bool> onFailed)
    {
        if (ParseUser.CurrentUser != null)
        {
            Loom.StartSingleThread(
            () =>
            {
                ParseUser.CurrentUser.FetchAsync().ContinueWith(r =>
                {
                    // The check and the callbacks run on the main thread so that handlers can work
                    // with Unity objects.
                    Loom.DispatchToMainThread(() =>
                    {

                        // A canceled or faulted fetch counts as a plain failure (false), not as a
                        // device mismatch.
                        if (r.IsCanceled || r.IsFaulted)
                        {
                            if (onFailed != null)
                                onFailed(false);
                        }
                        else
                        {
                            string UDID = string.Empty;
                            if (ParseUser.CurrentUser.TryGetValue("UDID", out UDID))
                            {
                                // string.Equals is an exact, case-sensitive comparison of the
                                // stored id with this device's id.
                                if (UDID.Equals(SystemInfo.deviceUniqueIdentifier))
                                {
                                    if (onSucceed != null)
                                        onSucceed(r.Result);
                                }
                                else
                                {
                                    if (onFailed != null)
                                        onFailed(true);
                                    // onFailed runs first, so the handler still sees the signed-in
                                    // user. LogOut then clears the cached record at once and ends
                                    // the session in the background.
                                    LogOut();
                                }
                            }
                            else
                            {
                                if (onFailed != null)
                                    onFailed(false);
                            }
                        }
                    });

                });
            });
        }
    }

    /// <summary>
    /// Works like UpdateUser, with two differences: with no signed-in user it calls onFailed(false)
    /// at once on the caller's thread, and when notifyOthers is set it broadcasts a registration
    /// status event after the callbacks in every outcome.
    /// </summary>
    public static void IsUserRegistered(bool notifyOthers, Action<ParseUser> onSucceed, Action<bool> onFailed)
    {
        if (ParseUser.CurrentUser != null)
        {
            Loom.StartSingleThread(delegate
            {
                ParseUser.CurrentUser.FetchAsync().ContinueWith(delegate(Task<ParseUser> r)
                {
                    Loom.DispatchToMainThread(delegate
                    {
                        if (r.IsCanceled || r.IsFaulted)
                        {
                            if (onFailed != null)
                                onFailed(false);
                        }
                        else
                        {
                            string UDID = string.Empty;
                            if (ParseUser.CurrentUser.TryGetValue("UDID", out UDID))
                            {
                                if (UDID.Equals(SystemInfo.deviceUniqueIdentifier))
                                {
                                    if (onSucceed != null)
                                        onSucceed(r.Result);
                                }
                                else
                                {
                                    if (onFailed != null)
                                        onFailed(true);
                                    LogOut();
                                }
                            }
                            else
                            {
                                if (onFailed != null)
                                    onFailed(false);
                            }
                        }

                        // The status event carries no message here, even after a failure, so
                        // listeners get an event on every path.
                        if (notifyOthers)
                            ChatStatus();
                    });

                });
            });
        }
        else
        {
            // No fetch takes place on this path, so the callback runs before the method returns.
            if (onFailed != null)
                onFailed(false);
            if (notifyOthers)
                ChatStatus();
        }

    }

    /// <summary>
    /// Asks Parse to send password reset instructions to the given email. It needs no signed-in
    /// user; a failure reaches onFailed with the message chosen by CorrectException.
    /// </summary>
    public static void ForgetPasswordInstructions(string email, Action onSucceed, Action<string> onFailed)
    {

        Loom.StartSingleThread(
                   () =>
                   {
                       ParseUser.RequestPasswordResetAsync(email).ContinueWith(result =>
                       {
                           if (result.IsCanceled || result.IsFaulted)
                           {
                               Loom.DispatchToMainThread(() =>
                               {
                                   if (onFailed != null)
                                       onFailed(CorrectException(result.Exception));

                               });
                           }
                           else
                           {
                               Loom.DispatchToMainThread(() =>
                               {
                                   if (onSucceed != null)
                                       onSucceed();
                               });
                           }
                       });
                   });
    }

    /// <summary>
    /// When a user is already signed in it only logs a warning and neither callback runs. Otherwise
    /// it stores the trimmed name, the password and both callbacks in static fields that SingUp and
    /// the shared UserAuthenticated and AuthenticationFailed read. Only one sign-up or login is
    /// tracked, so starting another before this one completes replaces these callbacks.
    /// </summary>
    public static void TryToSignUp(string _userName, string _password, Action<ParseUser> onSucceed, Action onFailed)
    {
        if (ParseUser.CurrentUser != null)
        {
            Debug.LogWarning("User already signed in");
            return;
        }

        failedAction = onFailed;
        // Leading and trailing spaces are removed, so " bob " signs up as "bob"; TryToLogIn passes
        // the name as typed.
        userName = _userName.Trim();
        password = _password;
        succeedAction = onSucceed;
        SingUp();
    }
    /// <summary>
    /// Each pending callback is set to null after it runs once, so a later authentication cannot
    /// fire it again.
    /// </summary>
    private static Action<ParseUser> succeedAction;
    private static Action failedAction;

    /// <summary>
    /// Builds a new user from the stored credentials and stamps it with this device's identifier
    /// under "UDID", the value that UpdateUser and IsUserRegistered later compare against.
    /// </summary>
    private static void SingUp()
    {
        var user = new ParseUser()
        {
            Username = userName,
            Password = password
        };
        user["UDID"] = SystemInfo.deviceUniqueIdentifier;

        Loom.StartSingleThread(
            () =>
            {
                user.SignUpAsync().ContinueWith(r =>
                {
                    if (r.IsFaulted || r.IsCanceled)
                    {
                        Loom.DispatchToMainThread(() =>
                        {
                            AuthenticationFailed(r.Exception);
                        });
                    }
                    else
                    {
                        Loom.DispatchToMainThread(() =>
                        {
                            // The local user object is handed on because SignUpAsync returns a
                            // plain task with no user result.
                            UserAuthenticated(user);
                        });
                    }
                });
            });
    }

    /// <summary>
    /// Sets the email on the local user first and then saves it. A failed save leaves the local
    /// email changed; with no signed-in user nothing happens and no callback runs.
    /// </summary>
    public static void SetEmail(string email, Action onSucceed, Action<string> onFailed)
    {
        if (ParseUser.CurrentUser != null)
        {
            ParseUser.CurrentUser.Email = email;
            Loom.StartSingleThread(
                () =>
                {
                    ParseUser.CurrentUser.SaveAsync().ContinueWith(result =>
                    {
                        if (result.IsCanceled || result.IsFaulted)
                        {
                            Loom.DispatchToMainThread(() =>
                            {
                                if (onFailed != null)
                                    onFailed(CorrectException(result.Exception));
                            });
                        }
                        else
                        {
                            Loom.DispatchToMainThread(() =>
                            {
                                if (onSucceed != null)
                                    onSucceed();
                            });
                        }
                    });
                });
        }
    }

    /// <summary>
    /// Same guard and shared-state pattern as TryToSignUp, but the name is stored as typed and
    /// LogIn handles the request.
    /// </summary>
    public static void TryToLogIn(string _userName, string _password, Action<ParseUser> onSucceed, Action onFailed)
    {
        if (ParseUser.CurrentUser != null)
        {
            Debug.LogWarning("User already signed in");
            return;
        }

        failedAction = onFailed;
        userName = _userName;
        password = _password;
        succeedAction = onSucceed;
        LogIn();

    }

    /// <summary>
    /// The cached record is cleared at once on the caller's thread. The server logout starts on a
    /// background thread and is not awaited, so ParseUser.CurrentUser can still be set right after
    /// this returns.
    /// </summary>
    public static void LogOut()
    {
        playerData = null;
        Loom.StartSingleThread(
            () =>
            {
                if (ParseUser.CurrentUser != null)
                    ParseUser.LogOutAsync();
            });
    }

    /// <summary>
    /// Logs in with the stored credentials. On success it first runs UserAuthenticated, which fires
    /// the caller's callback and the status event, then stamps this device's identifier into "UDID"
    /// and saves the user. As a result the account is bound to the device that logged in last.
    /// </summary>
    private static void LogIn()
    {
        Loom.StartSingleThread(
            () =>
            {
                ParseUser.LogInAsync(userName, password).ContinueWith(t =>
                {
                    if (t.IsFaulted || t.IsCanceled)
                    {
                        Loom.DispatchToMainThread(() =>
                        {
                            AuthenticationFailed(t.Exception);

                        });
                    }
                    else
                    {
                        Loom.DispatchToMainThread(() =>
                        {

                            UserAuthenticated(t.Result);
                            // Because this runs after the callback, the handler sees the UDID
                            // stored before this login; SyncParseObject starts the save of the new
                            // value.
                            ParseUser.CurrentUser["UDID"] = SystemInfo.deviceUniqueIdentifier;
                            SyncParseObject();

                        });
                    }
                });
            });
    }

    /// <summary>
    /// Shared success path for sign-up and login. It logs only in Debug build mode, runs and clears
    /// the pending success callback, then broadcasts a registration status with no message.
    /// </summary>
    private static void UserAuthenticated(ParseUser user)
    {

        if (GameManager.instance._buildMode == GameManager.BuildMode.Debug)
        {
            Debug.Log("Authentication Succeed");
        }

        if (succeedAction != null)
        {
            succeedAction(user);
            succeedAction = null;
        }
        ChatStatus();
    }

    /// <summary>
    /// Shared failure path for sign-up and login. It logs every inner exception message in Debug
    /// build mode, runs and clears the pending failure callback, then broadcasts a status that
    /// carries the message picked by CorrectException.
    /// </summary>
    private static void AuthenticationFailed(AggregateException exception)
    {
        foreach (Exception exc in exception.InnerExceptions)
        {
            if (GameManager.instance._buildMode == GameManager.BuildMode.Debug)
            {
                Debug.LogWarning("Authentication Failed : " + exc.Message);
            }
        }
        if (failedAction != null)
        {
            failedAction();
            failedAction = null;
        }

        ChatStatus(CorrectException(exception));
    }

    /// <summary>
    /// Builds a playerRegisterStatus chat event. A null or empty message leaves stringValue unset;
    /// any other message is put in a one-element array, so listeners can tell whether a message
    /// came with the event.
    /// </summary>
    private static void ChatStatus(string exception = "")
    {
        ChatEventArgs data = new ChatEventArgs();
        data.chatType = ChatType.playerRegisterStatus;
        if (!string.IsNullOrEmpty(exception))
        {
            data.stringValue = new string[1];
            data.stringValue[0] = exception;
        }
        ChatRoom.Chat(data);
    }
    #endregion

    #region Root And User Management

    /// <summary>
    /// Returns the message of the first inner exception whose message is not empty, or an empty
    /// string when there is none. If that message contains one of three timeout phrasings it is
    /// replaced by a fixed text. Example: inner messages "" and "The request timed out." give the
    /// second one, which is then replaced by "Operation timed out".
    /// </summary>
    private static string CorrectException(AggregateException exception)
    {
        string result = string.Empty;

        foreach (Exception exc in exception.InnerExceptions)
        {
            if (!string.IsNullOrEmpty(exc.Message))
            {
                result = exc.Message;
                break;
            }
        }

        // The match is case-sensitive, which is why "Timed out" is listed apart from "timed out";
        // a message with only "TIME OUT" is returned unchanged.
        if (result.Contains("time out") || result.Contains("timed out") || result.Contains("Timed out"))
            result = "Operation timed out";

        return result;

    }

    /// <summary>
    /// Starts saving the signed-in user without waiting for the result. Callers use it after
    /// writing fields such as "UDID" or "DataCode" on the user.
    /// </summary>
    private static void SyncParseObject()
    {
        if (ParseUser.CurrentUser != null)
            ParseUser.CurrentUser.SaveAsync();
    }
    #endregion

    #region General Methods

    /// <summary>
    /// Sends the current username with the new username, real name and avatar to the ChangeUserInfo
    /// cloud function and passes the returned user to OnSucceed. It reads
    /// ParseUser.CurrentUser.Username before the call, so a user must be signed in. No Loom thread
    /// is started here; the continuation runs off the main thread and dispatches back as the other
    /// methods do.
    /// </summary>
    public static void ChangeUserInfo(string newUsername, string newRealname, string newAvatar, Action<ParseUser> OnSucceed, Action<string> OnFailed)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("username", ParseUser.CurrentUser.Username);
        parameters.Add("newUsername", newUsername);
        parameters.Add("newRealname", newRealname);
        parameters.Add("newAvatar", newAvatar);

        ParseCloud.CallFunctionAsync<ParseUser>("ChangeUserInfo", parameters).ContinueWith(t =>
        {
            if (t.IsCanceled || t.IsFaulted)
            {
                Loom.DispatchToMainThread(() =>
                {
                    if (OnFailed != null)
                        OnFailed(CorrectException(t.Exception));
                });
            }
            else
            {
                Loom.DispatchToMainThread(() =>
                {
                    if (OnSucceed != null)
                        OnSucceed(t.Result);
                });
            }
        });
    }

    /// <summary>
    /// Sends the highscore and game name for the signed-in user to the HighScore cloud function. It
    /// returns at once when nobody is signed in and has no way to report the outcome to the caller.
    /// </summary>
    public static void SendTowerScore(int highscore, string gameName)
    {
        if (ParseUser.CurrentUser == null)
            return;

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("username", ParseUser.CurrentUser.Username);
        parameters.Add("score", highscore);
        parameters.Add("game", gameName);

        ParseCloud.CallFunctionAsync<ParseUser>("HighScore", parameters).ContinueWith(delegate(Task<ParseUser> t)
        {
            if (t.IsCanceled || t.IsFaulted)
            {
                Loom.DispatchToMainThread(() =>
                {

                });
            }
            else
            {
                Loom.DispatchToMainThread(() =>
                {
                });
            }
        });
    }

    /// <summary>
    /// Passes the given ip to the Install cloud function. It needs no signed-in user and reports
    /// nothing back.
    /// </summary>
    public static void SendInstallationInfo(string ip)
    {
        Loom.StartSingleThread(
                  () =>
                  {
                      Dictionary<string, object> parameters = new Dictionary<string, object>();
                      parameters.Add("ip", ip);

                      ParseCloud.CallFunctionAsync<string>("Install", parameters).ContinueWith(t =>
                      {
                          if (t.IsCanceled || t.IsFaulted)
                          {
                              Loom.DispatchToMainThread(() =>
                              {

                              });
                          }
                          else
                          {
                              Loom.DispatchToMainThread(() =>
                              {

                              });
                          }
                      });
                  });
    }

    /// <summary>
    /// Sends this device's identifier, the new password and the given username to the
    /// changePassword cloud function. The username comes from the caller rather than the current
    /// user, and the method makes no sign-in check of its own.
    /// </summary>
    public static void ChangePassword(string newPassword, Action OnSucceed, Action<string> OnFailed, string playerusername)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();

        parameters.Add("UDID", SystemInfo.deviceUniqueIdentifier);
        parameters.Add("newPassword", newPassword);
        parameters.Add("username", playerusername);

        ParseCloud.CallFunctionAsync<ParseUser>("changePassword", parameters).ContinueWith(t =>
        {
            if (t.IsCanceled || t.IsFaulted)
            {
                Loom.DispatchToMainThread(() =>
                {
                    if (OnFailed != null)
                        OnFailed(CorrectException(t.Exception));
                });
            }
            else
            {
                Loom.DispatchToMainThread(() =>
                {
                    if (OnSucceed != null)
                        OnSucceed();
                });
            }
        });
    }

    #endregion

    #region Sync

    /// <summary>
    /// Sends the current username and the cached entries as JSON to the NewCheckForTimeDifference
    /// cloud function. The bool given to OnFailed tells the cases apart: true means the server
    /// reported that an update is needed, false means the call itself failed. When the server
    /// answers false, the local cache is removed and OnSucceed runs. A user must be signed in,
    /// since the username is read before the call.
    /// </summary>
    public static void CheckForTimeDifference(Dictionary<double, string> cachedData, Action OnSucceed, Action<bool> OnFailed)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("username", ParseUser.CurrentUser.Username);
        parameters.Add("data", Utilities.DictionaryToJSON(cachedData));

        ParseCloud.CallFunctionAsync<bool>("NewCheckForTimeDifference", parameters).ContinueWith(delegate(Task<bool> t)
        {
            if (t.IsCanceled || t.IsFaulted)
            {
                Loom.DispatchToMainThread(() =>
                {
                    Debug.Log(CorrectException(t.Exception));
                    if (OnFailed != null)
                        OnFailed(false);
                });
            }
            else
            {
                Loom.DispatchToMainThread(delegate
                {
                    bool needUpdate = t.Result;
                    if (needUpdate)
                    {
                        if (OnFailed != null)
                            OnFailed(true);
                    }
                    else
                    {
                        // The cache is removed only when the server says no update is needed, so a
                        // failed call keeps the cached entries for a later attempt.
                        GameManager.instance.RemoveCache();
                        if (OnSucceed != null)
                            OnSucceed();
                    }
                });
            }
        });
    }

    /// <summary>
    /// Calls getServerTime with no parameters and passes the returned double to OnSucceed; it needs
    /// no signed-in user.
    /// </summary>
    public static void GetServerTime(Action<double> OnSucceed, Action OnFailed)
    {
        Loom.StartSingleThread(
                () =>
                {
                    ParseCloud.CallFunctionAsync<double>("getServerTime", null).ContinueWith(t =>
                    {
                        if (t.IsCanceled || t.IsFaulted)
                        {
                            Loom.DispatchToMainThread(() =>
                            {
                                if (OnFailed != null)
                                    OnFailed();
                            });
                        }
                        else
                        {
                            Loom.DispatchToMainThread(() =>
                            {
                                if (OnSucceed != null)
                                    OnSucceed(t.Result);
                            });
                        }
                    });
                });
    }

    #endregion

    /// <summary>
    /// Sends the current username and the factory names array to the GetBoostOffers cloud function
    /// and passes the returned string to the caller. With no signed-in user it returns at once and
    /// no callback runs.
    /// </summary>
    internal static void GetBoostOffers(string[] facsNames, Action<string> onBoostOffersResult, Action<string> onBoostOffersFailed)
    {
        if (ParseUser.CurrentUser == null)
            return;
        Loom.StartSingleThread(
            () =>
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("username", ParseUser.CurrentUser.Username);
                parameters.Add("factoriesNames", facsNames);

                ParseCloud.CallFunctionAsync<string>("GetBoostOffers", parameters).ContinueWith(t =>
                {
                    if (t.IsCanceled || t.IsFaulted)
                    {
                        Loom.DispatchToMainThread(() =>
                        {
                            if (onBoostOffersFailed != null)
                            {
                                onBoostOffersFailed(CorrectException(t.Exception));
                                // The exception is logged only inside the null check, so it goes
                                // unlogged when no failure handler is given.
                                Debug.Log(t.Exception);
                            }
                        });
                    }
                    else
                    {
                        Loom.DispatchToMainThread(() =>
                        {
                            if (onBoostOffersResult != null)
                                onBoostOffersResult(t.Result);
                        });
                    }
                });
            });
    }

    #region Sync Data

    /// <summary>
    /// Picks one of three paths. If the user has a "DataCode" and nothing is cached, it fetches
    /// that PlayerData record, caches it and sends. If a record is already cached, it sends
    /// straight away. If there is no "DataCode", it creates a new record when none is cached and
    /// sends, and SendData then writes the new id back to the user. A failed fetch sends nothing
    /// and nobody is told. A user must be signed in.
    /// </summary>
    public static void SyncData(Dictionary<string, string> data)
    {
        Loom.StartSingleThread(
        () =>
        {
            // The id is read straight into the shared playerDataID field, which SendData checks
            // after saving.
            if (ParseUser.CurrentUser.TryGetValue("DataCode", out playerDataID))
            {
                if (playerData == null)
                {
                    var query = ParseObject.GetQuery("PlayerData");
                    query.GetAsync(playerDataID).ContinueWith(t =>
                    {
                        if (t.IsCanceled || t.IsFaulted)
                        {
                            return;
                        }
                        playerData = t.Result;
                        // This SendData call runs on the fetch continuation's thread rather than
                        // on the Loom thread.
                        SendData(data);
                    });
                }
                else
                {
                    SendData(data);
                }
            }
            else
            {
                if (playerData == null)
                {
                    playerData = new ParseObject("PlayerData");
                }
                SendData(data);
            }
        });
    }

    /// <summary>
    /// Writes one sync into the cached record and saves it. data must hold a "cheated" entry that
    /// bool.Parse accepts; "owner" and "cheated" are always written, while "shemsh" and one history
    /// entry are written only when present. The city save is written only when not cheated and only
    /// for the first two city types. Example: cheated "false", current city cityTypes[1],
    /// population "1200" gives second_population "1200" and second_data set to the compressed JSON
    /// of the whole dictionary.
    /// </summary>
    private static void SendData(Dictionary<string, string> data)
    {

        bool cheated = bool.Parse(data["cheated"]);
        playerData["owner"] = ParseUser.CurrentUser.Username;
        if (data.ContainsKey("shemsh"))
            playerData["shemsh"] = data["shemsh"];
        playerData["cheated"] = cheated;
        if (data.ContainsKey("UserBehaviourHistory"))
            playerData.AddToList("UserBehaviourHistory", data["UserBehaviourHistory"]);
        if (!cheated)
        {
            CityType[] cityTypes = GameManager.instance.GetCityTypesList();
            CityType currentCityType = GameManager.instance.GetCurrentCityType();

            // A current city type other than the first two entries of the list writes no city data
            // at all, though the record is still saved.
            if (currentCityType == cityTypes[0])
            {
                if (data.ContainsKey("population"))
                    playerData["population"] = data["population"];
                // The whole dictionary is serialized, including the "cheated", "shemsh" and
                // history entries, before compression.
                playerData["data"] = Utilities.Compress(JsonConvert.SerializeObject(data));
            }
            else if (currentCityType == cityTypes[1])
            {
                if (data.ContainsKey("population"))
                    playerData["second_population"] = data["population"];
                playerData["second_data"] = Utilities.Compress(JsonConvert.SerializeObject(data));
            }
        }

        // Nobody waits on this save. A failure is only logged; a success raises a DataSynced chat
        // event on the main thread.
        playerData.SaveAsync().ContinueWith(result =>
        {
            if (result.IsCanceled || result.IsFaulted)
            {
                Debug.Log(CorrectException(result.Exception));
            }
            else
            {
                Loom.DispatchToMainThread(() =>
                {
                    ChatRoom.Chat(new ChatEventArgs(ChatType.DataSynced));
                });
                // A null or empty id means the record was created by SyncData, so the ObjectId set
                // by this save is stored under "DataCode" and the user is saved, letting later
                // syncs and GetPlayerData find the same record.
                if (string.IsNullOrEmpty(playerDataID))
                {
                    ParseUser.CurrentUser["DataCode"] = playerData.ObjectId;
                    SyncParseObject();
                }
            }
        });
    }

    /// <summary>
    /// Loads the PlayerData record named by the user's "DataCode", caches it, and on the main
    /// thread passes the decompressed first city data, second city data, population and shemsh to
    /// onSucceed. onFail tells three cases apart: null when the user has no "DataCode", the
    /// CorrectException message when the fetch fails, and a fixed text when the record has no
    /// "data". A user must be signed in.
    /// </summary>
    public static void GetPlayerData(Action<string, string, double, int> onSucceed, Action<string> onFail)
    {
        Loom.StartSingleThread(
            () =>
            {
                if (ParseUser.CurrentUser.TryGetValue("DataCode", out playerDataID))
                {
                    var query = ParseObject.GetQuery("PlayerData");
                    query.GetAsync(playerDataID).ContinueWith(t =>
                    {
                        if (t.IsCanceled || t.IsFaulted)
                        {
                            Loom.DispatchToMainThread(() =>
                            {
                                Debug.Log(t.Exception);
                                if (onFail != null)
                                    onFail(CorrectException(t.Exception));
                            });
                            return;
                        }

                        playerData = t.Result;
                        Loom.DispatchToMainThread(() =>
                        {
                            string data = string.Empty;

                            if (playerData.TryGetValue("data", out data))
                            {
                                string second_cityData;
                                playerData.TryGetValue("second_data", out second_cityData);
                                string population;
                                playerData.TryGetValue("population", out population);
                                string shemsh;
                                playerData.TryGetValue("shemsh", out shemsh);
                                if (onSucceed != null)
                                    onSucceed(Utilities.DeCompress(data), string.IsNullOrEmpty(second_cityData) ? second_cityData : Utilities.DeCompress(second_cityData), string.IsNullOrEmpty(population) ? 0 : double.Parse(population), string.IsNullOrEmpty(shemsh) ? 0 : int.Parse(shemsh));
                            }
                            else
                            {
                                // Reached when the record exists but holds no first-city data,
                                // even if second-city data is present.
                                Loom.DispatchToMainThread(() =>
                                {
                                    if (onFail != null)
                                        onFail("Problem in retrieving data");
                                });
                            }
                        });
                    });
                }
                else
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (onFail != null)
                            onFail(null);
                    });
                }
            });
    }
    #endregion

    #region Cloud Functions

    /// <summary>
    /// Sends the receipt with the current username, or an empty string when nobody is signed in, to
    /// the TransactionValidation cloud function. A failed call retries by calling this method
    /// again; the server's bool picks between OnSucceed and OnFailed. Example: four failures in a
    /// row bring retryCount to 1, 2 and 3, then the fourth failure resets it to 0 and calls
    /// OnFailed.
    /// </summary>
    public static void ValidatePurchase(string receipt, Action OnSucceed, Action OnFailed)
    {
        Loom.StartSingleThread(
        () =>
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("username", ParseUser.CurrentUser != null ? ParseUser.CurrentUser.Username : string.Empty);
            parameters.Add("receipt", receipt);

            ParseCloud.CallFunctionAsync<bool>("TransactionValidation", parameters).ContinueWith(t =>
            {
                if (t.IsCanceled || t.IsFaulted)
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        // retryCount is checked and changed on the main thread, but it is one
                        // static counter shared by every validation in progress.
                        if (retryCount < 3)
                        {
                            retryCount += 1;
                            ParseHelper.ValidatePurchase(receipt, OnSucceed, OnFailed);
                        }
                        else
                        {
                            retryCount = 0;
                            if (OnFailed != null)
                                OnFailed();
                        }
                    });
                }
                else
                {
                    // Any completed answer, valid or not, resets the counter so the next purchase
                    // starts with three retries.
                    retryCount = 0;
                    bool isValid = t.Result;
                    Loom.DispatchToMainThread(() =>
                    {
                        if (isValid)
                        {
                            if (OnSucceed != null)
                                OnSucceed();
                        }
                        else
                        {
                            if (OnFailed != null)
                                OnFailed();
                        }
                    });
                }
            });
        });
    }
    /// <summary>
    /// Counts consecutive failed validation calls; set back to 0 when a call completes or when
    /// ValidatePurchase gives up.
    /// </summary>
    private static int retryCount = 0;
    /// <summary>
    /// Tells the leagueResultShown cloud function that the league result was shown to the signed-in
    /// user. The returned string is ignored and result runs with no arguments; with no signed-in
    /// user it returns at once.
    /// </summary>
    public static void PlayerReceivedLeagueResult(Action result, Action<string> failed)
    {
        if (ParseUser.CurrentUser == null)
            return;
        Loom.StartSingleThread(
        () =>
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("username", ParseUser.CurrentUser.Username);

            ParseCloud.CallFunctionAsync<string>("leagueResultShown", parameters).ContinueWith(t =>
            {
                if (t.IsCanceled || t.IsFaulted)
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (failed != null)
                            failed(CorrectException(t.Exception));
                    });
                }
                else
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (result != null)
                            result();
                    });
                }
            });
        });
    }

    /// <summary>
    /// Sends the signed-in username and the offer index to the TryToBuyBoostOffer cloud function
    /// and passes the returned string to result. A failure is logged on the worker thread before
    /// the failure callback is dispatched.
    /// </summary>
    public static void TryToBuyBoostOffer(int boostIndex, Action<string> result, Action<string> onFailed)
    {
        if (ParseUser.CurrentUser == null)
            return;
        Loom.StartSingleThread(
        () =>
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("username", ParseUser.CurrentUser.Username);
            parameters.Add("index", boostIndex);

            ParseCloud.CallFunctionAsync<string>("TryToBuyBoostOffer", parameters).ContinueWith(t =>
            {
                if (t.IsCanceled || t.IsFaulted)
                {
                    Debug.Log(t.Exception);
                    Loom.DispatchToMainThread(() =>
                    {
                        if (onFailed != null)
                            onFailed(CorrectException(t.Exception));
                    });
                }
                else
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (result != null)
                            result(t.Result);
                    });
                }
            });
        });
    }

    /// <summary>
    /// Calls SeeBoostOffers for the signed-in user and passes the returned bool on. Both callbacks
    /// are optional, so callers can fire it without handling the answer.
    /// </summary>
    public static void SeeBoostOffers(Action<bool> result = null, Action<string> onFailed = null)
    {
        if (ParseUser.CurrentUser == null)
            return;
        Loom.StartSingleThread(
        () =>
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("username", ParseUser.CurrentUser.Username);

            ParseCloud.CallFunctionAsync<bool>("SeeBoostOffers", parameters).ContinueWith(t =>
            {
                if (t.IsCanceled || t.IsFaulted)
                {
                    Debug.Log(t.Exception);
                    Loom.DispatchToMainThread(() =>
                    {
                        if (onFailed != null)
                            onFailed(CorrectException(t.Exception));
                    });
                }
                else
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (result != null)
                            result(t.Result);
                    });
                }
            });
        });
    }

    /// <summary>
    /// Calls the NewUpdate cloud function for the signed-in user and passes the returned string to
    /// result; with no signed-in user it returns at once.
    /// </summary>
    public static void GetUpdate(Action<string> result, Action<string> failed)
    {
        if (ParseUser.CurrentUser == null)
            return;

        Loom.StartSingleThread(
        () =>
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("username", ParseUser.CurrentUser.Username);

            ParseCloud.CallFunctionAsync<string>("NewUpdate", parameters).ContinueWith(t =>
            {
                if (t.IsCanceled || t.IsFaulted)
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (failed != null)
                            failed(CorrectException(t.Exception));
                    });
                }
                else
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (result != null)
                            result(t.Result);
                    });

                }
            });
        });
    }

    /// <summary>
    /// Answers from the cached record when it holds a "leagueType"; the callback then runs at once
    /// on the caller's thread, before the method returns. Otherwise it asks the getLeagueType cloud
    /// function and calls back on the main thread. The server's answer is not written into the
    /// cache here.
    /// </summary>
    public static void GetLeagueType(Action<string> onSucceed, Action<string> failed)
    {
        if (ParseUser.CurrentUser == null)
            return;

        string type = string.Empty;
        if (playerData != null && playerData.TryGetValue("leagueType", out type))
        {
            if (onSucceed != null)
                onSucceed(type);
        }
        else
        {
            Loom.StartSingleThread(
            () =>
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("username", ParseUser.CurrentUser.Username);

                ParseCloud.CallFunctionAsync<string>("getLeagueType", parameters).ContinueWith(t =>
                {
                    if (t.IsCanceled || t.IsFaulted)
                    {
                        Loom.DispatchToMainThread(() =>
                        {
                            if (failed != null)
                                failed(CorrectException(t.Exception));
                        });
                    }
                    else
                    {
                        Loom.DispatchToMainThread(() =>
                        {
                            if (onSucceed != null)
                                onSucceed(t.Result);
                        });

                    }
                });
            });
        }
    }

    /// <summary>
    /// Chains two requests: it gets the league type, cached or from the server, then passes it to
    /// the getLeagueData cloud function. The same failed callback serves both steps, so a type
    /// lookup failure ends the chain before league data is requested.
    /// </summary>
    public static void GetLeagueData(Action<string> onSucceed, Action<string> failed)
    {
        if (ParseUser.CurrentUser == null)
            return;

        Loom.StartSingleThread(
        () =>
        {
            // When the type is cached, this lambda runs right away on the Loom thread; otherwise
            // it runs inside a main-thread dispatch after the server replies.
            GetLeagueType((type) =>
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("username", ParseUser.CurrentUser.Username);
                parameters.Add("leagueType", type);

                ParseCloud.CallFunctionAsync<string>("getLeagueData", parameters).ContinueWith(t =>
                {
                    if (t.IsCanceled || t.IsFaulted)
                    {
                        Loom.DispatchToMainThread(() =>
                        {
                            if (failed != null)
                                failed(CorrectException(t.Exception));
                        });
                    }
                    else
                    {
                        Loom.DispatchToMainThread(() =>
                        {
                            if (onSucceed != null)
                                onSucceed(t.Result);
                        });

                    }
                });

            }, failed);
        });
    }

    /// <summary>
    /// Calls the GetPrizeToken cloud function for the signed-in user and passes the returned string
    /// to succeed.
    /// </summary>
    public static void GetPrizeTokenData(Action<string> succeed, Action<string> failed)
    {
        if (ParseUser.CurrentUser == null)
            return;

        Loom.StartSingleThread(
        () =>
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("username", ParseUser.CurrentUser.Username);

            ParseCloud.CallFunctionAsync<string>("GetPrizeToken", parameters).ContinueWith(t =>
            {
                if (t.IsCanceled || t.IsFaulted)
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (failed != null)
                            failed(CorrectException(t.Exception));
                    });
                }
                else
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (succeed != null)
                            succeed(t.Result);
                    });

                }
            });
        });
    }

    /// <summary>
    /// Calls the getInvitationSectionInfo cloud function for the signed-in user and passes the
    /// returned string to succeed.
    /// </summary>
    public static void GetReferralSectionData(Action<string> succeed, Action<string> failed)
    {
        if (ParseUser.CurrentUser == null)
            return;
        Loom.StartSingleThread(
        () =>
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("username", ParseUser.CurrentUser.Username);

            ParseCloud.CallFunctionAsync<string>("getInvitationSectionInfo", parameters).ContinueWith(t =>
            {
                if (t.IsCanceled || t.IsFaulted)
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (failed != null)
                            failed(CorrectException(t.Exception));
                    });
                }
                else
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (succeed != null)
                            succeed(t.Result);
                    });

                }
            });
        });
    }

    /// <summary>
    /// Calls the getInvitationPrize cloud function for the signed-in user. The returned string is
    /// dropped, and succeed only reports that the call completed.
    /// </summary>
    public static void GetFollowersPrize(Action succeed, Action<string> failed)
    {
        if (ParseUser.CurrentUser == null)
            return;
        Loom.StartSingleThread(
        () =>
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("username", ParseUser.CurrentUser.Username);

            ParseCloud.CallFunctionAsync<string>("getInvitationPrize", parameters).ContinueWith(t =>
            {
                if (t.IsCanceled || t.IsFaulted)
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (failed != null)
                            failed(CorrectException(t.Exception));
                    });
                }
                else
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (succeed != null)
                            succeed();
                    });

                }
            });
        });
    }

    /// <summary>
    /// Calls the GetStoreInfo cloud function for the signed-in user and passes the returned string
    /// to succeed.
    /// </summary>
    public static void GetStoreInfo(Action<string> succeed, Action<string> onFailed)
    {
        if (ParseUser.CurrentUser == null)
            return;
        Loom.StartSingleThread(
        () =>
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("username", ParseUser.CurrentUser.Username);

            ParseCloud.CallFunctionAsync<string>("GetStoreInfo", parameters).ContinueWith(t =>
            {
                if (t.IsCanceled || t.IsFaulted)
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (onFailed != null)
                            onFailed(CorrectException(t.Exception));
                    });
                }
                else
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (succeed != null)
                            succeed(t.Result);
                    });

                }
            });
        });
    }

    /// <summary>
    /// Sends the invitation code, the signed-in username and a UDID to the setInvitationCode cloud
    /// function. The UDID comes from the caller, not from SystemInfo, unlike ChangePassword.
    /// </summary>
    public static void SubmitInvitationCode(string invitationCode, string UDID, Action succeed, Action<string> failed)
    {
        if (ParseUser.CurrentUser == null)
            return;
        Loom.StartSingleThread(
        () =>
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("UDID", UDID);
            parameters.Add("username", ParseUser.CurrentUser.Username);
            parameters.Add("invitationCode", invitationCode);

            ParseCloud.CallFunctionAsync<string>("setInvitationCode", parameters).ContinueWith(t =>
            {
                if (t.IsCanceled || t.IsFaulted)
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (failed != null)
                            failed(CorrectException(t.Exception));
                    });
                }
                else
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (succeed != null)
                            succeed();
                    });

                }
            });
        });
    }

    /// <summary>
    /// Sends the signed-in username, the money amount and the gem count to the BuyGem cloud
    /// function. The result is typed as object and turned into a string with ToString, so a numeric
    /// answer reaches the caller as text.
    /// </summary>
    public static void BuyGem(double money, int addedGem, Action<string> onSucceed, Action<string> onFailed)
    {
        if (ParseUser.CurrentUser == null)
            return;
        Loom.StartSingleThread(
        () =>
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("username", ParseUser.CurrentUser.Username);
            parameters.Add("money", money);
            parameters.Add("addedGem", addedGem);

            ParseCloud.CallFunctionAsync<object>("BuyGem", parameters).ContinueWith(t =>
            {
                if (t.IsCanceled || t.IsFaulted)
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (onFailed != null)
                            onFailed(CorrectException(t.Exception));
                    });
                }
                else
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (onSucceed != null)
                            onSucceed(t.Result.ToString());
                    });

                }
            });
        });
    }

    /// <summary>
    /// Sends the signed-in username and the avatar name to the BuyAvatar cloud function. The
    /// returned value is ignored; onSucceed only reports that the call completed.
    /// </summary>
    public static void BuyAvatar(string avatarName, Action onSucceed, Action<string> onFailed)
    {
        if (ParseUser.CurrentUser == null)
            return;
        Loom.StartSingleThread(
        () =>
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("username", ParseUser.CurrentUser.Username);
            parameters.Add("avatarName", avatarName);

            ParseCloud.CallFunctionAsync<object>("BuyAvatar", parameters).ContinueWith(t =>
            {
                if (t.IsCanceled || t.IsFaulted)
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (onFailed != null)
                            onFailed(CorrectException(t.Exception));
                    });
                }
                else
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        if (onSucceed != null)
                            onSucceed();
                    });

                }
            });
        });
    }
    #endregion
}
