/*
 * Logs the Facebook user into Parse and keeps an app-state object returned by the Parse cloud
 * function "fetchAppState", reporting progress through NotificationManager. Awake records the
 * instance behind every static call, so a ParseManager must have awakened before any of them runs.
 * Login runs a coroutine that polls the Parse task once per frame. On success it sets Ready,
 * starts the first fetch and posts LOGIN_NOTIFICATION. Each fetch sends StorageManager's pending
 * app events as parameters, stores the returned object in appState and posts UPDATED_NOTIFICATION.
 */
using UnityEngine;
using Parse;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using Facebook;

public class ParseManager : MonoBehaviour
{    
    public const string LOGIN_NOTIFICATION = "ParseLoginNotification";
    public const string UPDATED_NOTIFICATION = "ParseUpdatedNotification";
    
    private enum State
    {
        Initial,
        Authenticating,
        Loading,
        Ready, 
        Failed
    }
    
    private static ParseManager sharedManager;
    /// <summary>
    /// Read by IsLoggedIn and PublishPendingEvents. Only a successful login sets Ready, and a
    /// failed one sets Failed.
    /// </summary>
    private State currentState = State.Initial;

    /// <summary>
    /// Null until a fetch returns. ObjectNamed reads it directly, so it must not be called before
    /// then.
    /// </summary>
    private ParseObject appState;
    ParseObject savedGame;
        
    void Awake() 
    {
        // The most recently awakened instance becomes the shared one and survives scene loads.
        sharedManager = this;
        DontDestroyOnLoad(this.gameObject);
    }
    
    public static void Login(Action<string> completionHandler) 
    {
        sharedManager._Login(completionHandler);
    }

    public static bool IsLoggedIn()
    {
        return sharedManager.currentState == State.Ready;
    }

    /// <summary>
    /// Returns null when the latest app state has no such key.
    /// </summary>
    public static object ObjectNamed(string name)
    {
        if (sharedManager.appState.ContainsKey(name))
        {
            return sharedManager.appState[name];
        }
        return null;
    }
    
    /// <summary>
    /// Does nothing outside Ready, so events stay pending until login, and the first fetch after
    /// login sends them.
    /// </summary>
    public static void PublishPendingEvents() 
    {
        if (sharedManager.currentState == State.Ready) 
        {
            sharedManager.FetchAppState();
        }
    }

    void _Login(Action<string> completionHandler) 
    {
        StartCoroutine(LoginToParseWithFacebookUser(completionHandler));
    }
                
    /// <summary>
    /// Returns the Parse login task, or null if starting it throws.
    /// </summary>
    Task<ParseUser> StartLogin()
    {
        try {

            DateTime expiry = DateTime.Now.AddDays(10);
            return ParseFacebookUtils.LogInAsync(FB.UserId, FB.AccessToken, expiry);
            
        } catch (Exception ex) 
        {
            Debug.LogError(ex.Message);
            return null;
        }
    }
        
    System.Collections.IEnumerator LoginToParseWithFacebookUser(Action<string> completionHandler) 
    { 
        yield return null;
        
        // The Facebook token is passed with an expiry ten days after the current local time.
        DateTime expiry = DateTime.Now.AddDays(10);
        Task<ParseUser> loginTask = ParseFacebookUtils.LogInAsync(FB.UserId, FB.AccessToken, expiry);
        // The do-while yields before its first check, so the task is first polled a frame after it
        // starts.
        do {
            yield return null;
        } while (!loginTask.IsCompleted); 
        
        // A cancelled task carries no exception, so its message is "cancelled".
        if (loginTask.IsFaulted || loginTask.IsCanceled) 
        {
            currentState = State.Failed; 
            Debug.LogException(loginTask.Exception);
            completionHandler("Parse Login failed: " + (loginTask.IsCanceled ? "cancelled" : loginTask.Exception.Message));
            DumpParseError(loginTask.Exception);
        } 
        else 
        {
            // The handler runs before the state is Ready, so the events it queues go up with this
            // first fetch. The fetch only finishes frames later, so listeners should wait for
            // UPDATED_NOTIFICATION rather than assume state is present.
            completionHandler(null);
            currentState = State.Ready; 
            FetchAppState();
            NotificationManager.PostNotification(this, LOGIN_NOTIFICATION);
        }
    }

    void FetchAppState() 
    {
        StartCoroutine(FetchAppStateCoroutine());
    }

    /// <summary>
    /// Returns null rather than an empty list when nothing is pending.
    /// </summary>
    List<Dictionary<string, object>> EventsToUpload()
    {
        List<Dictionary<string, object>> events = null;
        if (StorageManager.PendingAppEvents.Count > 0) 
        {
            events = new List<Dictionary<string, object>>();
            foreach (var appEvent in StorageManager.PendingAppEvents) 
            {
                events.Add(appEvent.ToDictionary());
            }
        }
        return events;
    }

    Dictionary<string, object> DefaultParamers() 
    {
        // Stays null when there are no events, so the cloud call is made without parameters.
        Dictionary<string, object> parameters = null;
        
        var events = EventsToUpload();
        if (events != null) 
        {
            parameters = new Dictionary<string, object>();
            parameters["events"] = events;
        }
        
        return parameters;
    }

    System.Collections.IEnumerator FetchAppStateCoroutine() 
    {
        Dictionary<string, object> parameters = DefaultParamers();
        DumpParseParameters(parameters);
        Task<ParseObject> uploadTask = ParseCloud.CallFunctionAsync<ParseObject>("fetchAppState", parameters);
    
        while (!uploadTask.IsCompleted) 
        {
            yield return null;
        }
    
        // On failure appState keeps its previous value and no update is posted.
        if (uploadTask.IsCanceled || uploadTask.IsFaulted) 
        {
            Debug.LogError("Upload failed");
            DumpParseError(uploadTask.Exception);
        } 
        else 
        {
            // A successful task replaces appState even when its result is null.
            appState = uploadTask.Result;
            if (appState != null) 
            {
                Debug.Log("Upload succeeded: " + appState.ToString());
                // Listeners are told only when a non-null state arrives.
                NotificationManager.PostNotification(this, UPDATED_NOTIFICATION);
                DumpParseObject(appState);
            } else 
            {
                Debug.LogError("Upload failed: null app state returned");
            }
        }
    }

    void DumpParseParameters(Dictionary<string, object> parameters) 
    {
        // Serializes the parameters with MiniJSON for the log only.
        Debug.Log(Facebook.MiniJSON.Json.Serialize(parameters));
    }

    void DumpParseObject(ParseObject obj) 
    {
        var stringBuilder = new StringBuilder();
        
        // Logs only the keys of the object, not their values.
        foreach (var key in obj.Keys) 
        {
            stringBuilder.AppendLine("\t" + key);
        }
        
        Debug.Log(stringBuilder.ToString());
    }

    void DumpParseError(AggregateException exception) 
    {
        // A cancelled task has no exception to dump.
        if (exception == null) 
        {
            return;
        }
        foreach (Exception innerException in exception.InnerExceptions) 
        {
            ParseException parseException = innerException as ParseException;
            
            // Parse errors also log their Parse error code; other exceptions log only their
            // message.
            if (parseException != null) 
            {
                Debug.Log("Error message: " + parseException.Message);
                Debug.Log("Error code: " + parseException.Code);
            } else 
            {
                Debug.Log("Error message: " + innerException.Message);
            }
        }
    }
}
