/*
 * Wraps the Facebook SDK in one persistent MonoBehaviour whose static members all reach the
 * instance stored by Awake. Awake initializes the SDK. If a session already exists, LoadUserData
 * reads the granted permissions, then the profile, friends list and profile picture, and posts
 * notifications as the state moves through Initializing, Initialized, SigningIn and SignedIn.
 * Sign-in requests go through StartLoginToFacebook, which answers at once, waits for a sign-in
 * already under way, or starts a login coroutine; handlers receive null on success or an error
 * text. The login, wait and purchase coroutines poll currentState every frame, so they only finish
 * once the state leaves Initializing and SigningIn. The JSON-mapped types at the top describe the
 * Graph objects that FetchPurchaseData returns.
 */
using Rummy500;
using Facebook;
using Facebook.MiniJSON;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Image entry inside a purchase object, filled by Json.NET from the Graph response.
/// </summary>
[JsonObject]
public class FacebookImage
{
    [JsonProperty] public int width;
    [JsonProperty] public int height;
    [JsonProperty] public string url;
}

/// <summary>
/// Base for Graph objects; FacebookPurchase adds its own fields on top of the shared id.
/// </summary>
[JsonObject]
public class FacebookObject
{
    [JsonProperty] public string id;
}

[JsonObject]
public class FacebookPurchase : FacebookObject
{
    [JsonProperty] public string title;
    [JsonProperty] public string titlePlural;
    [JsonProperty] public string description;
    [JsonProperty] public string type;
    [JsonProperty] public string url;
    [JsonProperty] public List<FacebookImage> images;
    /// <summary>
    /// Binds the JSON key data to this field, because the field name differs from the key.
    /// </summary>
    [JsonProperty("data")] public FacebookPurchaseData purchaseData;
}

public class FacebookManager : MonoBehaviour
{
    /// <summary>
    /// Notification name posted after a sign-in finishes loading the profile and after a sign-out.
    /// </summary>
    public const string USER_STATE_UPDATED = "FacebookUserStateUpdated";

    public bool debugMode = false;
    /// <summary>
    /// Static members other than IsFacebookEnabled read this directly, so they require Awake to
    /// have run first.
    /// </summary>
    private static FacebookManager sharedManager = null;
    /// <summary>
    /// Holds first_name, name and id when the profile response had them. Together with the picture
    /// and friends it forms the cache that FetchLoggedInPlayerInfo reuses.
    /// </summary>
    private Dictionary<string, string> loggedInUser;
    private Sprite loggedInUserProfileImage;
    /// <summary>
    /// Raw friends entries from the profile response. It stays null when the response has no
    /// friends field, and then FetchLoggedInPlayerInfo never takes its cached path.
    /// </summary>
    private List<object> friends;
    private State currentState;
    /// <summary>
    /// Permission names reported as granted, plus names that RequestPermissions adds after a
    /// successful login. HasPermissions checks against this list, and ParsePermissions appends
    /// without removing duplicates.
    /// </summary>
    private List<string> grantedPermissions = new List<string>();
    /// <summary>
    /// Keyed by the picture request path rather than the final image URL, so a repeat request for
    /// the same user and size skips both network calls.
    /// </summary>
    private Dictionary<string, Sprite> imageCache = new Dictionary<string, Sprite>();

    /// <summary>
    /// Started is only the field's default before Awake; the other values are set as initialization
    /// and sign-in progress.
    /// </summary>
    private enum State
    {
        Started,
        Initializing,
        Initialized,
        SigningIn,
        SignedIn
    };

    /// <summary>
    /// All state changes pass through here, so debugMode logs each transition, e.g. Initialized
    /// -&gt; SigningIn.
    /// </summary>
    void SetCurrentState(State state)
    {
        if (debugMode)
        {
            Debug.Log(currentState + " -> " + state);
        }
        currentState = state;
    }

    /// <summary>
    /// A second instance logs an error and returns without replacing sharedManager; the first
    /// instance survives scene loads through DontDestroyOnLoad.
    /// </summary>
    void Awake()
    {
        if (sharedManager != null) {
            Debug.LogError("Facebook manager is being initialized more than once");
            return;
        }

        sharedManager = this;
        DontDestroyOnLoad(this);

        SetCurrentState(State.Initializing);
        // If the SDK is already initialized, the completion handler is called directly so the
        // state still advances past Initializing.
        if (!FB.IsInitialized) {
            FB.Init(OnFacebookInitComplete);
        } else {
            Debug.LogWarning("Skipping facebook initialization");
            OnFacebookInitComplete();
        }
    }

    /// <summary>
    /// Reports app activation. If a session is still valid, it starts loading user data in
    /// SigningIn; no handler is passed, so only the notifications announce the result.
    /// </summary>
    void OnFacebookInitComplete()
    {
        FB.ActivateApp();
        SetCurrentState(State.Initialized);
        if (FB.IsLoggedIn) {
            SetCurrentState(State.SigningIn);
            LoadUserData(null);

            if (debugMode) {
                Debug.Log("Signed in");
            }
        } else if (debugMode) {
            Debug.Log("Not signed in");
        }
    }

    /// <summary>
    /// Null until a profile has been loaded.
    /// </summary>
    public static Dictionary<string, string> CurrentUser {
        get { return sharedManager.loggedInUser; }
    }

    public static Sprite ProfileSprite {
        get { return sharedManager.loggedInUserProfileImage; }
    }

    /// <summary>
    /// Asks for the email scope. The handler receives null on success, "Cancelled" if the user
    /// backs out, or the SDK error text.
    /// </summary>
    public static void Signin(Action<string> handler)
    {
        Debug.Log("Signin");
        sharedManager.StartLoginToFacebook("email", handler);
    }

    /// <summary>
    /// Does nothing unless fully signed in, so a sign-in still in progress is left running.
    /// </summary>
    public static void Signout()
    {
        if (sharedManager.currentState == State.SignedIn) {
            FB.Logout();
            sharedManager.SetCurrentState(State.Initialized);

            NotificationManager.PostNotification(sharedManager, USER_STATE_UPDATED);
        }
    }

    /// <summary>
    /// Returns false while no instance exists; otherwise returns true only in SignedIn.
    /// </summary>
    public static bool IsFacebookEnabled()
    {
        if (sharedManager == null) {
            return false;
        }

        return sharedManager.currentState == State.SignedIn;
    }

    /// <summary>
    /// Returns false, which sends login errors to the branch that logs them and passes them to the
    /// handler.
    /// </summary>
    bool IsFacebookRequired()
    {
        return false;
    }

    /// <summary>
    /// Expects {data: [{permission, status}, ...]} and appends each entry whose status is granted.
    /// For example, [email granted, user_friends declined] adds only email. A missing data key or
    /// an entry that is not a dictionary throws.
    /// </summary>
    void ParsePermissions(string result)
    {
        Dictionary<string, object> resultObj = Json.Deserialize(result) as Dictionary<string, object>;
        List<object> data = resultObj["data"] as List<object>;
        foreach (Dictionary<string, object> entry in data) {
            string permission = (string)entry["permission"];
            string status = (string)entry["status"];
            if (status == "granted") {
                grantedPermissions.Add(permission);
            }
        }
    }

    /// <summary>
    /// There are three outcomes. When signed in with every requested scope, the handler is answered
    /// immediately. When a sign-in is in progress, it is awaited. Otherwise a login coroutine runs,
    /// and that coroutine also waits out initialization.
    /// </summary>
    void StartLoginToFacebook(string scope, Action<string> handler)
    {
        if (debugMode) {
            Debug.Log("StartLoginToFacebook");
        }

        if (currentState == State.SignedIn && HasPermissions(scope)) {
            if (debugMode) {
                Debug.Log("Already logged in");
            }
            handler(null);
        } else if (currentState == State.SigningIn) {
            if (debugMode) {
                Debug.Log("Waiting for signin to complete");
            }
            StartCoroutine(WaitForSigninToComplete(handler));
        } else {
            StartCoroutine(LoginToFacebook(scope, handler));
        }
    }

    /// <summary>
    /// The permission read runs first, and the profile fetch follows even when that read failed, so
    /// a session can still reach SignedIn without known permissions.
    /// </summary>
    void LoadUserData(Action<string> handler)
    {
        FB.API("/v2.2/me/permissions", HttpMethod.GET, delegate(FBResult response) {
            if (response.Error != null) {
                Debug.LogError(response.Error);
            } else {
                ParsePermissions(response.Text);
            }

            FetchLoggedInPlayerInfo(delegate (Dictionary<string, string> user, List<object> friends, Sprite profilePicture) {
                NotificationManager.PostNotification(this, "UserProfileUpdated");

                // SignedIn is set only after the profile and picture are loaded; if the profile
                // fetch fails this callback never runs and the state returns to Initialized.
                SetCurrentState(State.SignedIn);

                if (handler != null) {
                    handler(null);
                }
                NotificationManager.PostNotification(this, USER_STATE_UPDATED);
            });
        }, null);
    }

    /// <summary>
    /// The state is checked again after initialization ends, because the init callback may have
    /// moved it to SigningIn in the meantime.
    /// </summary>
    IEnumerator LoginToFacebook(string scope, Action<string> handler)
    {
        if (debugMode) {
            Debug.Log("LoginToFacebook");
        }

        while (currentState == State.Initializing) {
            yield return null;
        }

        if (currentState == State.SigningIn) {
            if (debugMode) {
                Debug.Log("Waiting for signin to complete");
            }
            StartCoroutine(WaitForSigninToComplete(handler));
        } else if (!IsFacebookEnabled() || !HasPermissions(scope)) {
            if (!IsFacebookEnabled() && scope.IndexOf("email") == -1) {
                // Always need email for facebook to work
                scope = "email,"+scope;
            }

            if (debugMode) {
                Debug.Log("Logging in: "+scope);
            }
            
            // Set before FB.Login so that other sign-in requests wait instead of opening a second
            // login.
            SetCurrentState(State.SigningIn);
            FB.Login(scope, delegate(FBResult result) {
                if (debugMode) {
                    Debug.Log("Loggin result: "+result.Text);
                }

                if (result.Error == null) {
                    if (FB.IsLoggedIn) {
                        // When already SignedIn, as after granting an extra permission, user data
                        // is not reloaded. The handler is called without waiting for LoadUserData,
                        // so the state may still be SigningIn when it runs.
                        if (currentState != State.SignedIn) {
                            LoadUserData(null);
                        }
                        handler(null);
                    } else {
                        if (debugMode) {
                            Debug.Log("Facebook Login cancelled: "+result.Text);
                        }
                        SetCurrentState(State.Initialized);
                        handler("Cancelled");
                    }
                } else if (IsFacebookRequired()) {
                    SetCurrentState(State.Initialized);
                    LoginToFacebook(scope, handler);
                } else {
                    Debug.LogError("Facebook Login Error: "+result.Error);
                    SetCurrentState(State.Initialized);
                    handler(result.Error);
                }
            });
        } else {
            handler(null);
        }
    }

    /// <summary>
    /// Passes null after SigningIn ends, however it ended; the resulting state, SignedIn or
    /// Initialized, shows the outcome.
    /// </summary>
    IEnumerator WaitForSigninToComplete(Action<string> handler)
    {
        while (currentState == State.SigningIn) {
            yield return null;
        }

        if (debugMode) {
            Debug.Log("Signin complete");
        }
        handler(null);
    }

    // API call to get all the necessary info on logged in player
    void FetchLoggedInPlayerInfo(Action<Dictionary<string, string>,
                                         List<object>,
                                         Sprite> handler)
    {
        // Cached data is used only when all three values are set. Otherwise one request refetches
        // the profile and up to 100 friends, each with first name and id.
        if (loggedInUser != null && loggedInUserProfileImage != null && friends != null) {
            handler(loggedInUser, friends, loggedInUserProfileImage);
        } else {
            FB.API("/v2.2/me?fields=id,first_name,name,friends.limit(100).fields(first_name,id)", Facebook.HttpMethod.GET, delegate (FBResult result) 
            {        
                Util.Log("APICallback");
                if (result.Error != null) {
                    Util.LogError(result.Error);
                    // The sign-in ends without a profile, so later sign-ins and fetches do not wait on it.
                    SetCurrentState(State.Initialized);
                    return;
                }

                // get the user
                loggedInUser = DeserializeJSONProfile(result.Text);

                // get friends list
                friends = DeserializeJSONFriends(result.Text);
            
                // The picture load must follow profile parsing because it needs the id. A failed
                // picture request passes a null sprite, which still completes the chain and
                // reaches the handler.
                LoadPicture(loggedInUser, delegate(Dictionary<string, string> user, Sprite image) 
                {
                    Util.Log("MyPictureCallback");
                    loggedInUserProfileImage = image;
                    handler(loggedInUser, friends, loggedInUserProfileImage);
                });
            });
        }
     }

    /// <summary>
    /// Sends a fixed app request; appRequestCallback only logs whether it was cancelled or sent.
    /// </summary>
    void onChallengeClicked() 
    {
        FB.AppRequest(
         "Friend Smash is smashing! Check it out.",
         title: "Play Friend Smash with me!",
                callback: appRequestCallback
        );
    }

    void appRequestCallback (FBResult result) 
    {
        Util.Log("appRequestCallback");
        if (result != null) {
            var responseObject = Json.Deserialize(result.Text) as Dictionary<string, object>;
            object obj = 0;
            if (responseObject.TryGetValue ("cancelled", out obj)) {
                Util.Log("Request cancelled");
            } else if (responseObject.TryGetValue ("request", out obj)) {
                Util.Log("Request sent");
            }
        }
    }

    /// <summary>
    /// Builds a Graph picture path, replacing the signed-in user's id with me. Optional width,
    /// height and type are appended, and redirect=false makes the API return JSON that holds the
    /// image URL. For example, another user's id with 128 and 128 yields
    /// .../picture?g&amp;width=128&amp;height=128&amp;redirect=false.
    /// </summary>
    private static string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null)
    {
        string url;
        
        if (facebookID == FB.UserId) {
            facebookID = "me";
        }

        url = string.Format("/v2.2/{0}/picture", facebookID);
        string query = width != null ? "&width=" + width.ToString() : "";
        query += height != null ? "&height=" + height.ToString() : "";
        query += type != null ? "&type=" + type : "";
        query += "&redirect=false";
        if (query != "") {
            url += "?g" + query;
        }
        return url;
    }

    private void dumpUserProfile(Dictionary<string, string> up) {
        foreach (string p in up.Keys) {
            Debug.Log(p);
        }
    }

    /// <summary>
    /// Entries are keyed by request path, so different users never share one. A sprite is cached
    /// only after its download finishes; request failures are not cached, so a later call tries
    /// again.
    /// </summary>
    private void LoadPicture(Dictionary<string, string> user, Action<Dictionary<string, string>, Sprite> block)
    {
        dumpUserProfile(user);
        // Throws KeyNotFoundException when the profile had no id.
        string facebookID = user["id"];
        string url = GetPictureURL(facebookID, 128, 128);
        if (imageCache.ContainsKey(url)) {
            block(user, imageCache[url]);
        } else {
            FB.API(url, Facebook.HttpMethod.GET, delegate(FBResult result) {
                if (result.Error != null) {
                    Util.LogError(result.Error);
                    block(user, null);
                    return;
                }

                var imageUrl = DeserializePictureURLString(result.Text);
                // delay the loading of the image until the urls have been eval'ed.
                StartCoroutine(LoadPictureCoroutine(imageUrl, (Sprite sprite) => {
                    imageCache[url] = sprite;
                    block(user, sprite);
                }));
            });
        }
    }
    
    /// <summary>
    /// Yielding the WWW suspends the coroutine until the download ends. The sprite then spans the
    /// whole texture with a centred pivot.
    /// </summary>
    IEnumerator LoadPictureCoroutine(string url, Action<Sprite> block)
    {
        WWW www = new WWW(url);
        yield return www;
        Sprite s = Sprite.Create(www.texture,
                                  new Rect(0, 0, www.texture.width, www.texture.height),
                                  new Vector2(0.5f, 0.5f));
        block(s);
    }
    
    /// <summary>
    /// Copies only first_name, name and id; keys absent from the response are left out rather than
    /// set to null.
    /// </summary>
    private static Dictionary<string, string> DeserializeJSONProfile(string response)
    {
        var responseObject = Json.Deserialize(response) as Dictionary<string, object>;
        object firstNameH;
        object nameH;
        object idH;
        var profile = new Dictionary<string, string>();
        if (responseObject.TryGetValue("first_name", out firstNameH)) { profile["first_name"] = (string)(firstNameH); }
        if (responseObject.TryGetValue("name", out nameH)) { profile["name"] = (string)(nameH); }
        if (responseObject.TryGetValue("id", out idH)) { profile["id"] = (string)(idH); }
        return (profile);
    }

    /// <summary>
    /// Returns the data array, or an empty list when that key is absent.
    /// </summary>
    private static List<object> DeserializeScores(string response)
    {
        var responseObject = Json.Deserialize(response) as Dictionary<string, object>;
        object scoresH;
        var scores = new List<object>();
        if (responseObject.TryGetValue("data", out scoresH)) {
            scores = (List<object>)(scoresH);
        }
        return (scores);
    }

    /// <summary>
    /// Reads friends.data and returns null when the response has no friends field.
    /// </summary>
    private static List<object> DeserializeJSONFriends(string response)
    {
        var responseObject = Json.Deserialize(response) as Dictionary<string, object>;
        object friendsH;
        List<object> friendsList = null;
        if (responseObject.TryGetValue("friends", out friendsH))
        {   
            var friendsDictionary = (Dictionary<string, object>)(friendsH);
            friendsList = (List<object>)(friendsDictionary["data"]);
        }
        return (friendsList);
    }

    private static string DeserializePictureURLString(string response)
    {
        return DeserializePictureURLObject(Json.Deserialize(response));
    }
    
    /// <summary>
    /// Expects {data: {url: ...}}, the shape a redirect=false picture request returns. Returns null
    /// when url is missing, and that null is then passed on to the download.
    /// </summary>
    private static string DeserializePictureURLObject(object pictureObj)
    {
        var picture = (Dictionary<string, object>)(((Dictionary<string, object>)(pictureObj))["data"]);
        object urlH = null;
        if (picture.TryGetValue("url", out urlH)) {
            return ((string)(urlH));
        }
        return null;
    }

    /// <summary>
    /// Posts a feed story that links to the app with a challenge parameter set to the user id, or
    /// to guest when not logged in.
    /// </summary>
    private static void _PostShare(string message)
    {
        FB.Feed(
                "",
                link: "http://apps.facebook.com/" + FB.AppId + "/?challenge_brag=" + (FB.IsLoggedIn ? FB.UserId : "guest"),
                linkName: message,
                linkCaption: "I just smashed friends! Can you beat it?",
                linkDescription: "",
                picture: "http://www.friendsmash.com/images/logo_large.jpg"
                );
    }

    /// <summary>
    /// Every comma-separated name must appear in grantedPermissions, and names are compared
    /// exactly, so a space after a comma becomes part of the name. For example,
    /// email,publish_actions with only email granted returns false.
    /// </summary>
    bool HasPermissions(string perms)
    {
        bool hasPerms = true;
        string[] permissions = perms.Split(',');
        foreach (var permission in permissions) {
            if (!grantedPermissions.Contains(permission)) {
                hasPerms = false;
                break;
            }
        }
        return hasPerms;
    }

    /// <summary>
    /// After a login callback without an error, the requested names are added to grantedPermissions
    /// directly rather than read again from the API. The handler receives error == null.
    /// </summary>
    void RequestPermissions(string permissions, Action<bool> handler)
    {
        if (!HasPermissions(permissions)) {
            StartLoginToFacebook(permissions, (string error) => {
                if (!IsFacebookEnabled()) {
                    Debug.LogWarning("Facebook is disabled");
                } else if (error != null) {
                    Debug.LogError("Could not get requested permissions: "+permissions+"\n"+error);
                } else {
                    var permsArray = permissions.Split(',');
                    foreach (string perm in permsArray) {
                        if (!grantedPermissions.Contains(perm)) {
                            grantedPermissions.Add(perm);
                        }
                    }
                }
                handler(error == null);
            });
        } else {
            handler(true);
        }
    }

    /// <summary>
    /// Obtains publish_actions first, then uploads the screenshot as a JPEG in a multipart form
    /// together with the message. The file name carries a random number from 0 to 999999. On
    /// failure, the log also lists the permissions held.
    /// </summary>
    public static void ShareScreenShot(string message, Texture2D screenShot, Action<bool> handler)
    {
        sharedManager.RequestPermissions("publish_actions", (bool success) => {
            if (!success) {
                handler(false);
                return;
            }

            string fileName = String.Format("Cribbage{0}.jpg", UnityEngine.Random.Range(0, 1000000));
            WWWForm form = new WWWForm();
            form.AddBinaryData("image", screenShot.EncodeToJPG(), fileName);
            form.AddField("message", message);

            FB.API("/v2.2/me/photos", HttpMethod.POST, delegate(FBResult result) {
                if (result.Error != null) {
                    var debugPerms = new StringBuilder();
                    debugPerms.Append("Photo upload failed: ");
                    debugPerms.Append(result.Text);
                    debugPerms.Append("\n\n");
                    debugPerms.Append("Permissions: ");
                    foreach (var perm in sharedManager.grantedPermissions) {
                        debugPerms.Append(perm);
                        debugPerms.Append(",");
                    }
                    Debug.LogError("Photo upload failed: "+debugPerms.ToString());
                }

                handler(result.Error == null);
            }, form);
        });
    }

    public static void FetchPurchaseData(string[] objectIds, Action<string, List<FacebookPurchase>> handler)
    {
        sharedManager._FetchPurchaseData(objectIds, handler);
    }

    void _FetchPurchaseData(string[] objectIds, Action<string, List<FacebookPurchase>> handler)
    {
        StartCoroutine(FetchPurchaseDataCoroutine(objectIds, handler));
    }

    /// <summary>
    /// Waits out Initializing and then SigningIn in that order, so a sign-in that starts right when
    /// initialization ends is also awaited before the request is built.
    /// </summary>
    IEnumerator FetchPurchaseDataCoroutine(string[] objectIds, Action<string, List<FacebookPurchase>> handler)
    {
        while (currentState == State.Initializing) {
            yield return null;
        }

        while (currentState == State.SigningIn) {
            yield return null;
        }

        // all objects and actions in Graph API are represented by ids, so to send a request
        // we need to first format these ids as query params
        StringBuilder sb = new StringBuilder("?ids=");
        // Joins the ids with commas, e.g. a and b give ?ids=a,b, and an empty array sends just
        // ?ids=.
        bool firstAdded = false;
        foreach(var objectId in objectIds) {
            if (firstAdded) {
                sb.Append(',');
            }
            sb.Append(objectId);
            firstAdded = true;
        }
        Debug.Log(sb.ToString());
        FB.API(sb.ToString(), Facebook.HttpMethod.GET, (FBResult result) => {
            if (result.Error != null) {
                Debug.LogError(result.Error);
                handler(result.Error, null);
            } else {
                Debug.Log("SM: Success");
                // The response is an object keyed by id; only its values are kept, in the
                // dictionary's enumeration order.
                var dataObjects = JsonConvert.DeserializeObject<Dictionary<string, FacebookPurchase>>(result.Text);

                var purchaseData = new List<FacebookPurchase>();
                foreach(var ht in dataObjects.Values) {
                    purchaseData.Add(ht);
                }

                handler(null, purchaseData);
            }
        }, null);
    }
}
