/*
 * Keeps one registry of social-network channels, keyed by network id, and fans login, logout,
 * friend loading, requests, story posts, achievements and pause out to whichever channels
 * implement the matching interface. InitializeWithZLiveAppId fills the registry and reloads the
 * persisted uid-to-zid map, and it must run before the other calls, which find nothing to do on an
 * empty registry. Login(Action) walks each channel through session checks and identity steps, then
 * starts paging friends. Each friend page is enriched in batches, first with zids (cached per
 * network and saved to preferences) and then with player ids, before RebuildFriendLists turns the
 * per-network cache into the shared Friends, AppFriends and NonAppFriends lists. Achievement
 * progress is kept per network and also as one merged value per common id.
 */
using System.Linq;
using System;
using System.Collections.Generic;

namespace Legacy.Wellezo.Dravalin
{
using ZMiniJSON;

public class WellezoMiSocial
{
  private const string kLogGroup = "WellezoMiSocial";

  public const int EXPLICITLY_LOGGED_OUT = 1;
  public const int EXPLICITLY_LOGGED_IN = 2;
  /// <summary>
  /// Called by the per-network Login when a session is neither gated, suspended nor already
  /// settled; gets the session, an action that retries that Login, and the caller's callback to end
  /// the attempt.
  /// </summary>
  public static Action<WellezoUsersession,Action,Action> ResolveIdentityConflicts = null;
  /// <summary>
  /// Invoked after every RebuildFriendLists and once during initialization, so listeners can read
  /// the newly built friend lists.
  /// </summary>
  public static Action ProcessFriends = null;
  /// <summary>
  /// Maps a channel-specific achievement id to a common id; nothing in this class calls it.
  /// </summary>
  public static MapAchievementDelegate AchievementIdToCommonId;
  /// <summary>
  /// Maps a common id to a channel's own achievement id. An empty result makes ReportProgress skip
  /// that channel, and the value "hide" marks the achievement as hidden. When it is null, the
  /// common id is used unchanged.
  /// </summary>
  public static MapAchievementDelegate CommonIdToAchievementId;

  public static string PlayerName;
  public static string PictureURL;

  public static string Gender = string.Empty;
  public static string Email = string.Empty;
  public static int MinAge = 0;
  public static int MaxAge = 0;
  public static string City = string.Empty;

  /// <summary>
  /// Page size passed to a friend channel's first Friends call, which starts at offset 0.
  /// </summary>
  public static int kFriendsToRequest = 50;
  /// <summary>
  /// Cap on each of AppFriends and NonAppFriends in RebuildFriendLists; it also decides in
  /// CacheFriends whether more pages are fetched.
  /// </summary>
  public static int kMaxFriendsToCache = 500;
  /// <summary>
  /// Batch sizes for CallBatched in CacheFriends: at most this many entries go into one player-id
  /// or zid-map request.
  /// </summary>
  public static int PlayerIdGetLimit = 50;
  public static int ZidsMapLimit = 50;

  /// <summary>
  /// Suffix added to the preferences key "zidsMap" under which the uid-to-zid cache is stored; read
  /// through ZidsMapKey.
  /// </summary>
  static string _ZidsMapKey = null;

  /// <summary>
  /// Channel objects keyed by network. The values are typed as object, and each feature finds its
  /// channels by casting to an interface, so a channel takes part only in the features it
  /// implements.
  /// </summary>
  static Dictionary<ZDKSNID, object> channels = new Dictionary<ZDKSNID, object>();
  public static SODictionary<Dictionary<string,string>> Friends = new SODictionary<Dictionary<string,string>>();
  public static SODictionary<Dictionary<string,string>> AppFriends = new SODictionary<Dictionary<string,string>>();
  public static SODictionary<Dictionary<string,string>> NonAppFriends = new SODictionary<Dictionary<string,string>>();
  /// <summary>
  /// Raw friend cache per network, keyed by the network's own uid, with each value holding string
  /// fields such as zid, snZid and playerId. The public lists are rebuilt from it.
  /// </summary>
  private static Dictionary<ZDKSNID, SODictionary<Dictionary<string,string>>> friends = new Dictionary<ZDKSNID, SODictionary<Dictionary<string, string>>>();

  /// <summary>
  /// Last known progress per network, keyed by that channel's own achievement id.
  /// </summary>
  private static Dictionary<ZDKSNID, SODictionary<float>> achievements = new Dictionary<ZDKSNID, SODictionary<float>>();
  /// <summary>
  /// Merged progress keyed by common id; written only after every channel has handled a
  /// ReportProgress call.
  /// </summary>
  private static SODictionary<float> coalescedAchievements = new SODictionary<float>();

  /// <summary>
  /// Per-network uid-to-zid cache, filled by GetZids and LoadZidMap and written to preferences by
  /// SaveZidMap.
  /// </summary>
  private static Dictionary<ZDKSNID, Dictionary<string,string> > sZidMap = new Dictionary<ZDKSNID, Dictionary<string,string>>();

  public static event Action<bool> UnityHidden;

  /// <summary>
  /// Returns null both when no channel is registered for snid and when the registered channel does
  /// not implement T.
  /// </summary>
  private static T GetInterface<T>(ZDKSNID snid) where T : class
  {
    object item;
    channels.TryGetValue(snid, out item);
    if (item == null)
      return null;
    return item as T;
  }

  /// <summary>
  /// Same lookup as the one-argument overload, but runs errCb when the result is null, so callers
  /// can just skip their work on null without reporting the error again.
  /// </summary>
  private static T GetInterface<T>(ZDKSNID snid, Action errCb) where T : class
  {
    var c = GetInterface<T>(snid);
    if (c == null)
    {
      if(errCb != null)
        errCb();
      return c;
    }
    return c;
  }

  /// <summary>
  /// Set-once: only the first assignment while the stored value is null takes effect, and later
  /// values are ignored. A null value reads back as an empty string. LoadZidMap reads it during
  /// InitializeWithZLiveAppId, so a key assigned after that call is not used for that load.
  /// </summary>
  public static string ZidsMapKey
  {
    get { return _ZidsMapKey ?? string.Empty; }
    set
    {
      if (_ZidsMapKey == null)
      {
        _ZidsMapKey = value;
      }
    }
  }

  /// <summary>
  /// Becomes true only when a full Login(Action) round over all channels has finished;
  /// IsNotConnected reports nothing before that.
  /// </summary>
  static bool loginAttempted = false;

  /// <summary>
  /// Keyed by the integer value of a ZDKSNID. Set to true when a channel login starts friend
  /// loading, and set to false when CacheFriends stops paging for that network.
  /// </summary>
  public static Dictionary<int, bool> isLoadingFriends = new Dictionary<int, bool>();
  public static void RaiseUnityHidden(bool hidden)
  {
    if (UnityHidden != null)
      UnityHidden(hidden);
  }

  /// <summary>
  /// The order matters. Channels are registered first, so the achievement loads and LoadZidMap
  /// below can find them. Channels that support achievements without a connect step load at once,
  /// while connect channels load achievements later in the per-network Login, once a session is
  /// settled.
  /// </summary>
  public static void InitializeWithZLiveAppId(string zLiveAppId)
  {
    WellezoAuth.OnLogoutExcept += LogoutExcept;
    channels[ZDKSNID.Facebook] = new WellezoMiSocialFacebook();
    channels[ZDKSNID.Google] = new WellezoMiSocialGooglePlay();
    channels[ZDKSNID.WellezoWithFriends] = new WellezoMiSocialWFN();
    loginAttempted = false;

    foreach (var c in channels)
    {
      WellezoMiSocial.IConnectChannel cc = c.Value as WellezoMiSocial.IConnectChannel;
      WellezoMiSocial.IAchievementChannel ac = c.Value as WellezoMiSocial.IAchievementChannel;
      if (cc == null && ac != null)
      {
        LoadAchievements(c.Key);
      }
    }

    if (ProcessFriends != null)
    {
      ProcessFriends();
    }

    LoadZidMap();
  }

  /// <summary>
  /// Clears the callbacks, player name, picture and the friend and achievement caches. It keeps the
  /// channel registry, the zid map, isLoadingFriends, ZidsMapKey and the profile fields such as
  /// Gender and City.
  /// </summary>
  public static void Reset()
  {
    ResolveIdentityConflicts = null;
    ProcessFriends = null;

    PlayerName = null;
    PictureURL = null;

    friends = new Dictionary<ZDKSNID, SODictionary<Dictionary<string, string>>>();
    Friends = new SODictionary<Dictionary<string,string>>();
    AppFriends = new SODictionary<Dictionary<string,string>>();
    NonAppFriends = new SODictionary<Dictionary<string,string>>();
    achievements = new Dictionary<ZDKSNID, SODictionary<float>>();
    coalescedAchievements = new SODictionary<float>();
  }

  /// <summary>
  /// A network counts as connected whenever the session manager returns a session for it, with the
  /// second argument false.
  /// </summary>
  public static bool IsConnected(ZDKSNID snid)
  {
    return WellezoUsersessionManager.Singleton.GetSession(snid, false) != null; 
  }

  /// <summary>
  /// Stays false until a Login(Action) round has completed, so a network that simply has not been
  /// tried yet is not reported as disconnected.
  /// </summary>
  public static bool IsNotConnected(ZDKSNID snid)
  {
    return loginAttempted && !IsConnected(snid);
  }

  /// <summary>
  /// Subscribed to WellezoAuth.OnLogoutExcept in InitializeWithZLiveAppId. Each other channel is
  /// logged out with no-op callbacks, so results and failures are ignored.
  /// </summary>
  public static void LogoutExcept(ZDKSNID snid)
  {
    Action nothingToDo = delegate() { };
    foreach (var c in channels)
    {
      if (snid == c.Key) // All except this one!!
      {
        continue;
      }
      Logout(c.Key, nothingToDo, nothingToDo);
    }
  }

  /// <summary>
  /// With force set, the channel logout runs even when IsConnected is false. Without force, a
  /// disconnected network reports success at once, and reqCb runs without touching caches or
  /// session.
  /// </summary>
  public static void Logout(ZDKSNID snid, Action reqCb, Action errCb, bool force = false)
  {
    bool logged_in = IsConnected(snid);
    if (!logged_in && !force) // Not logged in, log out is success
    {
        reqCb();
        return;
    }
    // Runs only after the channel confirms logout. It empties that network's achievements and
    // friends, lets CacheFriends rebuild the shared lists, and only then clears the session.
    Action aFinal = delegate()
    {
        CacheAchievements(snid, new SODictionary<float>());
        friends[snid] = new SODictionary<Dictionary<string, string>>();
        // Must be called after we remove friends to update the friend lists
        CacheFriends(snid, new Dictionary<string, Dictionary<string, string>>(), null);

        WellezoUsersessionManager.Singleton.ClearSession(snid);

        reqCb(); // Log out is complete.
    };
    // When no connect channel exists, errCb has already run inside GetInterface and nothing else
    // happens.
    var interfce = GetInterface<WellezoMiSocial.IConnectChannel>(snid, errCb);
    if (interfce != null)
    {
        var callbackId = DRAVALINComponent.RegisterCallback(aFinal, errCb);
        interfce.Logout(callbackId);
    }
  }

    /// <summary>
    /// Used for gated sessions. It builds a one-entry map keyed by the session zid and passes it to
    /// GetPlayerIds, which writes playerId into the same inner dictionary if one is found. The
    /// session is then marked New and no longer Gated even when no player id came back. A missing
    /// session or a zid of 0 goes to errCb.
    /// </summary>
    private static void PopulatePlayerId(ZDKSNID snid, Action reqCb, Action errCb)
    {
        WellezoUsersession session = WellezoUsersessionManager.Singleton.GetSession(snid, true);
        if (session == null || session.Zid == 0)
        {
            errCb();
            return;
        }
        string zid = WellezoConvert.ToStringInvariant(session.Zid);
        var data = new Dictionary<string, Dictionary<string, string>>();
        data[zid] = new Dictionary<string, string>();
        data[zid]["zid"] = zid;
        Action populated = delegate()
        {
            string playerId;
            if (data[zid].TryGetValue("playerId", out playerId))
            {
                session.PlayerId = playerId;
            }
            session.New = true;
            session.Gated = false;
            reqCb();
        };
        GetPlayerIds(data, populated, errCb);
    }

    /// <summary>
    /// Reentrant state machine for one network. Each branch either ends by calling callback, or
    /// does one step and calls Login again. For example, a gated session runs PopulatePlayerId,
    /// which sets New=true and Gated=false. The retry then finds Processed false and New true,
    /// skips the settle branch, and goes to ResolveIdentityConflicts if that is set.
    /// </summary>
    private static void Login(ZDKSNID snid, Action callback)
    {
        if (IsConnected(snid))
        {
            callback();
            return;
        }

        WellezoUsersession session = WellezoUsersessionManager.Singleton.GetSession(snid, true);
        if (session == null)
        {
            var interfce = GetInterface<WellezoMiSocial.IConnectChannel>(snid, callback);
            if (interfce != null)
            {
                // After the channel login succeeds, Login runs again to handle the new session,
                // and then friend paging starts. The callback may therefore fire before any
                // friends have arrived.
                Action loggedIn = delegate()
                {
                    Login(snid, callback);
                    isLoadingFriends[(int)snid] = true;
                    LoadFriends(snid);
                };
                var callbackId = DRAVALINComponent.RegisterCallback(loggedIn, callback);
                interfce.Login(callbackId);
            }
            return;
        }
        if (session.Gated)
        {
            PopulatePlayerId(snid, delegate() { Login(snid, callback); }, callback);
            return;
        }
        if (session.Suspended)
        {
            callback();
            return;
        }
        // A session that is both processed and new needs nothing more.
        if (session.Processed && session.New)
        {
            callback();
            return;
        }
        // First sight of an existing, non-new session: its friends and achievements are brought in
        // once.
        if (!session.Processed && !session.New)
        {
            session.Processed = true; // Logout will reset it back to false!
            RebuildFriendLists();
            LoadAchievements(snid);
            callback();
            return;
        }
        if (ResolveIdentityConflicts == null)
        {
            callback();
            return;
        }
        ResolveIdentityConflicts(session, delegate() { Login(snid, callback); }, callback);
    }

  /// <summary>
  /// Runs the per-network Login on every channel and counts completions down. reqCb and the
  /// loginAttempted flag fire only when every channel has called back. For example, with three
  /// channels, the third callback brings inflight from 1 to 0.
  /// </summary>
  public static void Login(Action reqCb)
  {
    int inflight = channels.Count;
    if (inflight == 0)
    {
      loginAttempted = true;
      reqCb();
    }
    else
    {
      Action loopCb = delegate()
          {
              inflight--;
              if (inflight == 0)
              {
                  loginAttempted = true;
                  reqCb();
              }
          };
      foreach (var c in channels)
      {
        Login(c.Key, loopCb);
      }
    }
  }

    /// <summary>
    /// Asks the channel to ensure read access; reqCb and errCb are registered with
    /// DRAVALINComponent and only the returned id reaches the channel.
    /// </summary>
    public static void AcquireUserSession(ZDKSNID snid, Action reqCb, Action errCb)
    {
      var interfce = GetInterface<WellezoMiSocial.IConnectChannel>(snid, errCb);
      if (interfce != null)
      {
        var req = DRAVALINComponent.RegisterCallback(reqCb, errCb);
        interfce.EnsureRead(req);
      }
    }

    /// <summary>
    /// Asks the identity service about the current user's own zid and answers true if any
    /// otherNetworkIds entry has an snId whose string form equals the numeric value of snid. A
    /// missing session, a zid of 0 or a null reply goes to errCb.
    /// </summary>
    static void IdentityHasSnid(ZDKSNID snid, Action<bool> reqCb, Action errCb)
    {
        if (DapiClientV2.Singleton.CurrentSessionObject == null || DapiClientV2.Singleton.CurrentSessionObject.Zid == 0)
        {
            errCb();
            return;
        }
        List<string> zids = new List<string>(0);
        zids.Add(WellezoConvert.ToStringInvariant(DapiClientV2.Singleton.CurrentSessionObject.Zid));
        WellezoIdentityManager.Singleton.GetUserPlayerIdsInNetwork(zids, null, null, false, delegate(Dictionary<string, object> d1, string errorMessage)
        {
            if (d1 == null)
            {
                errCb();
                return;
            }
            var infos = (List<object>)d1["list"];
            foreach (var info in infos)
            {
                var d = (Dictionary<string, object>)info;
                if (!d.ContainsKey("otherNetworkIds"))
                {
                    continue;
                }
                List<object> others = new List<object>((List<object>)d["otherNetworkIds"]);
                if(others==null)
                {
                    continue;
                }
                foreach(var o in others)
                {
                    var oid = (Dictionary<string, object>)o;
                    object osn;
                    if(!oid.TryGetValue("snId", out osn))
                    {
                        continue;
                    }
                    // Both sides are turned into invariant strings, so the number 3 and the string
                    // "3" from the reply match.
                    if(WellezoConvert.ToStringInvariant(osn) != WellezoConvert.ToStringInvariant((int)snid))
                    {
                        continue;
                    }
                    reqCb(true);
                    return;
                }
            }
            reqCb(false);
        });
    }

    /// <summary>
    /// Only channels that implement IPauseChannel are told; the others are skipped without error.
    /// </summary>
    public static void Pause(bool pause)
    {
      foreach (var c in channels)
      {
        Pause(c.Key, pause);
      }
    }

    private static void Pause(ZDKSNID snid, bool pause)
    {
      var interfce = GetInterface<IPauseChannel>(snid);
      if (interfce != null)
      {
        interfce.Pause(pause);
      }
    }

    /// <summary>
    /// True when at least one network whose channel can list friends currently has a session.
    /// </summary>
    public static bool AnyFriendChannels()
    {
        foreach (var c in channels)
        {
            if (!(c.Value is IFriendChannel))
            {
                continue;
            }
            if(WellezoUsersessionManager.Singleton.GetSession(c.Key, false) == null)
            {
                continue;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when any registered network has a session, whatever its channel supports.
    /// </summary>
    public static bool AnyChannels()
    {
        foreach (var c in channels)
        {
            if (WellezoUsersessionManager.Singleton.GetSession(c.Key, false) == null)
            {
                continue;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Requests only the first page; CacheFriends gets a more action from the channel and asks for
    /// later pages itself.
    /// </summary>
    private static void LoadFriends(ZDKSNID snid)
    {
      var interfce = GetInterface<WellezoMiSocial.IFriendChannel>(snid);
      if (interfce != null)
      {
        interfce.Friends(0, kFriendsToRequest, CacheFriends);
      }
    }

    /// <summary>
    /// Rebuilds all three public lists from the per-network cache, skipping networks that have no
    /// session. Friends with a playerId go to AppFriends keyed by that id; the others go to
    /// NonAppFriends keyed by their network uid. Friends gets the union, so entries with the same
    /// key from different networks overwrite each other. The inner dictionaries are shared, not
    /// copied.
    /// </summary>
    private static void RebuildFriendLists()
    {
        Friends = new SODictionary<Dictionary<string, string>>();
        AppFriends = new SODictionary<Dictionary<string, string>>();
        NonAppFriends = new SODictionary<Dictionary<string, string>>();

        foreach (var friendType in friends)
        {
            WellezoUsersession session = WellezoUsersessionManager.Singleton.GetSession(friendType.Key, false);
            if (session == null)
            {
                continue;
            }
            foreach (var friend in friendType.Value)
            {
                Dictionary<string, string> fdata = friend.Value as Dictionary<string, string>;

                bool isAppUser = fdata.ContainsKey("playerId");
                string playerId = isAppUser ? fdata["playerId"] : friend.Key;
                var outdict = isAppUser ? AppFriends : NonAppFriends;
                // A list holds at most kMaxFriendsToCache entries; further friends are skipped.
                if (outdict.Count >= kMaxFriendsToCache)
                {
                    continue;
                }

                outdict[playerId] = fdata;
                Friends[playerId] = fdata;
            }
        }

        if (ProcessFriends != null)
        {
            ProcessFriends();
        }
    }

    /// <summary>
    /// Signature that friend channels call with one page. data maps network uid to friend fields,
    /// and more fetches the next page or is null when there are no more pages.
    /// </summary>
    public delegate void CacheFriendsCallback(ZDKSNID snid, Dictionary<string, Dictionary<string, string>> data, Action more);

    /// <summary>
    /// Handles one page of friends. Zids are looked up in batches of ZidsMapLimit. Entries that
    /// have both a real zid and an "installed" field then get player ids in batches of
    /// PlayerIdGetLimit, written into the same inner dictionaries. After that, the page is merged
    /// into the per-network cache. A failure in either stage drops the page without merging it and
    /// leaves isLoadingFriends unchanged. A null page is ignored.
    /// </summary>
    private static void CacheFriends(ZDKSNID snid, Dictionary<string, Dictionary<string, string>> data, Action more)
    {
        Action complete = delegate()
            {
                if (!friends.ContainsKey(snid))
                {
                    friends[snid] = new SODictionary<Dictionary<string, string>>();
                }
                foreach (var tmp in data)
                {
                    friends[snid][tmp.Key] = tmp.Value;
                }
                if (more != null)
                {
                    // Paging goes on while either public list is under the cap. These counts come
                    // from the most recent RebuildFriendLists, which runs only when paging stops,
                    // so pages already merged in this run are not counted yet.
                    if (AppFriends.Count < kMaxFriendsToCache || NonAppFriends.Count < kMaxFriendsToCache)
                    {
                        more();

                    }
                    else
                    {
                        isLoadingFriends[(int)snid] = false;
                        RebuildFriendLists();
                    }
                }
                else
                {
                    isLoadingFriends[(int)snid] = false;
                    RebuildFriendLists();
                }
            };

        Action fail = delegate() { };
        if (data == null)
        {
            return;
        }
        if (data.Count > 0)
        {
            CallBatched(ZidsMapLimit, data, (tmp, cb, err) => GetZids(snid, tmp, cb, err), delegate()
                {
                    var accountless = KeyOnAndFilterBy(data, "zid", "installed");
                    CallBatched(PlayerIdGetLimit, accountless, GetPlayerIds, complete, fail);
                }, fail);
        }
        else
        {
            // An empty page skips both lookups, which is how Logout clears a network and rebuilds
            // the lists at once.
            complete();
        }

    }

  /// <summary>
  /// A null snuids list is passed on as a null array. errCb runs here when the network has no
  /// request channel.
  /// </summary>
  public static void SendRequestToFriendsWithSnuids(List<string> snuids,
                                                    ZDKSNID snid,
                                                    string msg, string desc, Dictionary<string, string> mapOfArgs,
                                                    Action<List<string>> reqCb, Action errCb)
  {
    var intrfc = GetInterface<WellezoMiSocial.IRequestChannel>(snid, errCb);
    if (intrfc != null)
    {
        intrfc.Request(snuids==null? null : snuids.ToArray(), msg, desc, mapOfArgs, reqCb, errCb);
    }
  }

  /// <summary>
  /// Queries every channel. Channels without requests answer null and are skipped. Each non-null
  /// list comes with a delete action bound to its own network, and key is copied per iteration so
  /// that each action keeps its own network.
  /// </summary>
  public static void GetRequests(Action<List<object>, Action<string>> complete)
  {
    foreach(var c in channels)
    {
      var key = c.Key;
      GetRequests(key, (data) =>
      {
        if (data != null)
        {
          complete(data, (id) =>
              {
                DeleteRequest(key, id);
              });
        }
      });
    }
  }

  private static void DeleteRequest(ZDKSNID snid, string requestId)
  {
      var ic = GetInterface<WellezoMiSocial.IRequestChannel>(snid);
      if (ic != null)
      {
          ic.DeleteRequest(requestId);
      }
  }

  private static void GetRequests(ZDKSNID snid, Action<List<object>> callback)
  {
      var request = GetInterface<WellezoMiSocial.IRequestChannel>(snid, () => {
          if(callback != null)
          {
            callback(null);
          }
      });
      if(request != null)
      {
        request.GetRequests(callback);
      }
  }

  /// <summary>
  /// Asks the channel for post permission through a registered callback id; errCb runs directly
  /// when the channel cannot post.
  /// </summary>
  public static void EnsurePost(ZDKSNID snid, Action reqCb, Action errCb)
  {
    IPostChannel inter = GetInterface<IPostChannel>(snid, errCb);
    if (inter != null)
    {
      var callbackId = DRAVALINComponent.RegisterCallback(reqCb, errCb);
      inter.EnsurePost(callbackId);
    }
  }

  /// <summary>
  /// Posts to every channel and calls complete once, with true if at least one channel posted.
  /// Channels that cannot post stories count as false. For example, with three channels and only
  /// one posting, complete(true) runs after the third callback. With no channels, complete(false)
  /// runs at once.
  /// </summary>
  public static void PostStory(string actionPath, string objectType, string objectPath,
          Action<bool> complete = null,
          Dictionary<string, string> optionalArgs = null)
  {
    int inflight = channels.Count;
    bool ret = false;
    if (inflight == 0)
    {
      if(complete != null)
      {
        complete(ret);
      }
      return;
    }
    Action<bool> callback = delegate(bool posted)
    {
      ret |= posted;
      inflight--;
      if (inflight == 0 && complete != null)
      {
        complete(ret);
      }
    };
    foreach(var c in channels)
    {
      PostStory(c.Key, actionPath, objectType, objectPath, callback, optionalArgs);
    }
  }

  private static void PostStory(ZDKSNID snid, string actionPath, string objectType, string objectPath,
          Action<bool> callback = null,
          Dictionary<string, string> optionalArgs = null)
  {
    var i = GetInterface<IStoryChannel>(snid, () => {
        if (callback != null)
        {
            callback(false);
        }
    });
    if (i != null)
    {
      i.PostStory(actionPath, objectType, objectPath, callback, optionalArgs);
    }
  }

  /// <summary>
  /// True when, for any channel that supports achievements, the mapped id is exactly "hide".
  /// </summary>
  public static bool IsAchievementHidden(string id)
  {
    foreach (var c in channels)
    {
      IAchievementChannel ac = c.Value as IAchievementChannel;
      if (ac == null)
      {
        continue;
      }
      var tmp = CommonIdToAchievementId == null ? id : CommonIdToAchievementId(c.Key, id);
      if(!string.IsNullOrEmpty(tmp) && tmp == "hide")
      {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// True when any channel that supports achievements maps the id to a non-empty value other than
  /// "hide". With no mapping delegate, any non-empty id counts.
  /// </summary>
  public static bool IsAchievementSystem(string id)
  {

    foreach (var c in channels)
    {
      IAchievementChannel ac = c.Value as IAchievementChannel;
      if (ac == null)
      {
        continue;
      }
      var tmp = CommonIdToAchievementId == null ? id : CommonIdToAchievementId(c.Key, id);
      if(!string.IsNullOrEmpty(tmp) && tmp != "hide")
      {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Sends progress to every channel and records the merged value only after all of them have
  /// called back. Channels without achievements call back at once and still count. With no
  /// channels, the value is stored directly.
  /// </summary>
  public static void ReportProgress(string id, float oldProgress, float newProgress, Action callback)
  {
    int inflight = channels.Count;
    if (inflight == 0)
    {
      coalescedAchievements[id] = newProgress;
      if (callback != null)
      {
        callback();
      }
      return;
    }
    foreach (var c in channels)
    {
      ReportProgress(c.Key, id, oldProgress, newProgress, delegate()
          {
            inflight--;
            if (inflight == 0)
            {
              coalescedAchievements[id] = newProgress;
              if (callback != null)
              {
                callback();
              }
            }
          });
    }
  }

  /// <summary>
  /// Returns 0 for an id that has never been reported.
  /// </summary>
  public static float GetProgress(string id)
  {
    float ret = 0f;
    coalescedAchievements.TryGetValue(id, out ret);
    return ret;
  }

  /// <summary>
  /// claimedProgress is passed to the channel as the old value, while the cached per-network value
  /// decides whether this is a reset.
  /// </summary>
  private static void ReportProgress(ZDKSNID snid, string id, float claimedProgress, float newProgress, Action callback)
  {
    var interfce = GetInterface<WellezoMiSocial.IAchievementChannel>(snid);
    if (interfce == null)
    {
      if(callback != null)
      {
        callback();
      }
      return;
    }
    var commonId = CommonIdToAchievementId == null ? id : CommonIdToAchievementId(snid, id);
    if (string.IsNullOrEmpty(commonId))
    {
      if (callback != null)
      {
        callback();
      }
      return;
    }

    float oldProgress = 0f;
    SODictionary<float> pairs;
    achievements.TryGetValue(snid, out pairs);
    if (pairs == null)
    {
      pairs = new SODictionary<float>();
      achievements[snid] = pairs;
    }
    pairs.TryGetValue(commonId, out oldProgress);
    // Dropping to 0 or below from 100 or more means a reset of every achievement on this network.
    // The cache is swapped for an empty one first, but pairs still points to the earlier
    // dictionary, so its keys are still collected. Achievements are then reset and reloaded.
    if (newProgress <= 0 && oldProgress >= 100f)
    {
      CacheAchievements(snid, new SODictionary<float>()); // Don't process results
      // Clear all
      List<string> oldKeys = new List<string>(0);
      foreach (var o in pairs)
      {
        oldKeys.Add(o.Key);
      }
      ResetProgress(snid, oldKeys, delegate(bool success)
      {
        LoadAchievements(snid);
        if (callback != null)
        {
          callback();
        }

      });
    }
    else
    {
      interfce.ReportProgress(commonId, claimedProgress, newProgress);
      pairs[commonId] = newProgress;
      if (callback != null)
      {
        callback();
      }
    }
  }

  /// <summary>
  /// The loaded data replaces the network's whole cache, rather than being merged into it.
  /// </summary>
  private static void LoadAchievements(ZDKSNID snid)
  {
    IAchievementChannel c = GetInterface<IAchievementChannel>(snid);
    if (c != null)
    {
      c.LoadAchievements(delegate(SODictionary<float> data)
          {
            CacheAchievements(snid, data);
          });
    }
  }

  /// <summary>
  /// A missing channel reports false to callback.
  /// </summary>
  private static void ResetProgress(ZDKSNID snid, List<string> oldKeys, Action<bool> callback)
  {
    var c = GetInterface<IAchievementChannel>(snid, () => { callback(false); });
    if (c != null)
    {
      c.ResetProgress(oldKeys, callback);
    }
  }

  private static void CacheAchievements(ZDKSNID snid, SODictionary<float> data)
  {
    achievements[snid] = data;
  }

  // Returns a map of dictionaries (node maps) whose key actually has the field 'filter',
  // and whose [field] value is not null nor "0"
  private static Dictionary<string, Dictionary<string, string>> KeyOnAndFilterBy(Dictionary<string, Dictionary<string, string>> data, string field, string filter)
  {
      Dictionary<string, Dictionary<string, string> > filteredBy = new Dictionary<string, Dictionary<string,string>>();
      string val;
      foreach (var d in data)
      {
          if (!d.Value.ContainsKey(filter))
              continue;
          if (!d.Value.TryGetValue(field, out val))
              continue;
          if (string.IsNullOrEmpty(val) || val == "0")
              continue;
          filteredBy[val] = d.Value;
          d.Value.Remove(filter);
      }
      return filteredBy;
  }

  /// <summary>
  /// Splits data into chunks of at most limit entries and calls call for each one. reqCb runs once
  /// all chunks succeed, and at most one of reqCb or errCb ever runs. For example, 120 entries with
  /// a limit of 50 gives batches = 2 + 1 = 3, with chunks of 50, 50 and 20. An empty data calls
  /// reqCb at once. The count is fixed before any call, so chunks that finish synchronously are
  /// counted correctly.
  /// </summary>
  private static void CallBatched(int limit, Dictionary<string, Dictionary<string,string>> data, Action<Dictionary<string, Dictionary<string,string>>, Action, Action> call, Action reqCb, Action errCb)
  {
    if (data.Count <= 0)
    {
      if(reqCb != null)
      {
        reqCb();
      }
      return;
    }
    int batches = (data.Count / limit) + (data.Count % limit == 0 ? 0 : 1);
    bool done = false;
    Action failedCb = delegate()
    {
      if(!done && errCb != null)
      {
        errCb();
      }
      // After an error, later successes still count down, but done keeps reqCb from running.
      done = true; // Only one error
    };
    Action successCb = delegate()
    {
      batches--;
      if (batches == 0)
      {
        if (!done && reqCb != null)
        {
          reqCb();
        }
        done = true;
      }
    };
    var tmp = new Dictionary<string, Dictionary<string, string>>();
    foreach (var d in data)
    {
      tmp[d.Key] = d.Value;
      if (tmp.Count >= limit)
      {
        call(tmp, successCb, failedCb);
        tmp = new Dictionary<string, Dictionary<string,string>>();
      }
    }
    if (tmp.Count > 0)
    {
      call(tmp, successCb, failedCb);
    }
  }

  /// <summary>
  /// Takes a network and a common id and returns that channel's id. Callers treat an empty result
  /// as unsupported and "hide" as hidden.
  /// </summary>
  public delegate string MapAchievementDelegate(ZDKSNID snid, string id);

  /// <summary>
  /// callbackId values come from DRAVALINComponent.RegisterCallback, which holds the success and
  /// error actions for the channel to complete.
  /// </summary>
  public interface IConnectChannel
  {
    void Login(string callbackId);
    void EnsureRead(string callbackId);
    void Logout(string callbackId);
  }

  /// <summary>
  /// Friends delivers a page through the given callback. The shown caller asks for offset 0 and
  /// then relies on the more action for later pages.
  /// </summary>
  public interface IFriendChannel : IConnectChannel
  {
    void Friends(int offset, int limit, CacheFriendsCallback cacheFriends);
  }

  /// <summary>
  /// Progress ids here are the channel's own ids, mapped from common ids by
  /// CommonIdToAchievementId.
  /// </summary>
  public interface IAchievementChannel
  {
    void LoadAchievements(Action<SODictionary<float>> callback);
    void ReportProgress(string id, float oldProgress, float progress);
    void ResetProgress(List<string> oldKeys, Action<bool> callback);
  }

  public interface IRequestChannel : IConnectChannel
  {
    void Request(string[] snuids, string title, string body, Dictionary<string, string> mapOfArgs,
        Action<List<string>> reqCb, Action errCb);
    void GetRequests(Action<List<object>> callback);
    void DeleteRequest(string requestId);
  }

  public interface IPostChannel : IConnectChannel
  {
    void EnsurePost(string callbackId);
  }

  public interface IStoryChannel : IConnectChannel, IPostChannel
  {
    void PostStory(string actionPath, string objectType, string objectPath,
            Action<bool> callback = null,
            Dictionary<string, string> optionalArgs = null);
  }

  public interface IPauseChannel
  {
    void Pause(bool pause);
  }

    /// <summary>
    /// Replaces hexadecimal character references of the form "&amp;#x" + hex + ";" by splitting on
    /// "&amp;#x" and converting the text before each first semicolon. Example: "A&amp;#x41;B"
    /// splits into ["A", "41;B"] and is rejoined as "AAB". A null input returns null.
    /// </summary>
    public static string DecodeHtmlChars(string source)
    {
        if (source == null)
        {
            return source;
        }
        var tmp = source.Split(new string[] { "&#x" }, System.StringSplitOptions.None);
        // The first segment comes before any "&#x", so the loop starts at 1.
        for (int i = 1; i < tmp.Length; i++)
        {
            int semicolon = tmp[i].IndexOf(';');
            if (semicolon < 0)
            {
                continue;
            }
            var replace = tmp[i].Substring(0, semicolon);
            try
            {
                var n = Convert.ToInt32(replace, 16);
                tmp[i] = (char)n + tmp[i].Substring(semicolon + 1);
            }
            catch
            {
                // Unable to parse character
            }
        }
        return string.Join(string.Empty, tmp);
    }

  /// <summary>
  /// Fills zid and snZid on each entry from the per-network cache. Only uids that are not cached go
  /// to the "zids.map" call. Replies are added to the cache and the whole cache is saved. When
  /// every uid is already cached, reqCb runs without a network call.
  /// </summary>
  public static void GetZids(ZDKSNID snid, Dictionary<string, Dictionary<string, string>> data, Action reqCb, Action errCb)
  {
      Dictionary<string, string> zidMap = null;
      if (!sZidMap.TryGetValue(snid, out zidMap))
      {
          zidMap = new Dictionary<string, string>();
          sZidMap[snid] = zidMap;
      }

      var unknownZids = new List<string>(0);
      string zid;
      foreach (var d in data)
      {
          if (!zidMap.TryGetValue(d.Key, out zid))
          {
              unknownZids.Add(d.Key);
              continue;
          }
          d.Value["zid"] = zid;
          d.Value["snZid"] = zid;
      }
      if (unknownZids.Count <= 0)
      {
          reqCb();
          return;
      }
      Dictionary<string, object> args = new Dictionary<string, object>();
      // The network is sent as the invariant string of its numeric enum value.
      args.Add("fromNetwork", WellezoConvert.ToStringInvariant((int)snid));
      args.Add("uids", unknownZids);
      DapiClientV2.Singleton.Call("zids.map", string.Empty, args, true, delegate(DapiResponse dresponse)
      {
          if (dresponse.Error)
          {
              errCb();
              return;
          }
          var uidReplies = dresponse.Data as Dictionary<string, object>;
          foreach (var u2z in uidReplies)
          {
              string requested_uid = u2z.Key;
              Dictionary<string, object> zidb = u2z.Value as Dictionary<string, object>;
              if (zidb == null)
              {
                  continue;
              }
              object val;
              // The reply is looked up under the key "18", and only string or long values are
              // accepted as the zid.
              if (zidb.TryGetValue("18", out val))
              {
                  if(val is string || val is long)
                  {
                      data[requested_uid]["zid"] = WellezoConvert.ToStringInvariant(val);
                      data[requested_uid]["snZid"] = WellezoConvert.ToStringInvariant(val);
                      zidMap[ requested_uid] = WellezoConvert.ToStringInvariant(val);
                  }
              }
          }
          SaveZidMap();
          reqCb();
      });
  }

    /// <summary>
    /// Looks up player ids for the zids used as keys in data, writing playerId, and sometimes
    /// needsAssignment, into those entries. A missing session before or during the reply, a null
    /// reply, or any exception while reading the reply goes to errCb. An empty data succeeds at
    /// once.
    /// </summary>
    public static void GetPlayerIds(Dictionary<string, Dictionary<string, string>> data, Action reqCb, Action errCb)
    {
        if (DapiClientV2.Singleton.CurrentSessionObject == null)
        {
            errCb();
            return;
        }
        if (data.Count <= 0)
        {
            reqCb();
            return;
        }
        var keys = data.Keys.ToList<string>();
        WellezoIdentityManager.Singleton.GetUserPlayerIdsInNetwork(keys, null, null, false, delegate(Dictionary<string, object> d1, string errorMessage)
        {
            try
            {
                if (d1 == null)
                {
                    errCb();
                    return;
                }
                if (DapiClientV2.Singleton == null || DapiClientV2.Singleton.CurrentSessionObject == null)
                {
                    errCb();
                    return;
                }
                var networkIds = WellezoUtil.GetList<object>(d1, "list");
                if (networkIds != null)
                {
                    foreach (var networkId in networkIds)
                    {
                        var ni = networkId as Dictionary<string, object>;
                        if (ni == null) continue;

                        var id = WellezoUtil.GetDictionary(ni, "networkId");
                        object _currzid;
                        if (id == null || !id.TryGetValue("zid", out _currzid))
                        {
                            continue;
                        }
                        var currzid = _currzid == null ? null : WellezoConvert.ToStringInvariant(_currzid);
                        // Reply entries whose zid is not one of the requested keys are ignored.
                        if (string.IsNullOrEmpty(currzid) || !data.ContainsKey(currzid))
                        {
                            continue;
                        }

                        var pid = WellezoUtil.GetDictionary(ni, "playerIds");
                        if (pid == null) continue;

                        var appPid = WellezoUtil.GetDictionary(pid, WellezoConstants.AppId);
                        // The app's player-id map is keyed by zid and must contain the current
                        // zid, or the entry is skipped.
                        if (appPid == null || !appPid.ContainsKey(currzid))
                        {
                            continue;
                        }
                        // Picks the smallest player id by string.Compare among all zids in the app
                        // map. For example, with {"5": p2, "9": p1} and current zid "5", the
                        // smallest is p1 and the current one is p2, so "5" is flagged
                        // needsAssignment and given p1.
                        string smallestId = null;
                        string currid = null;
                        foreach (var pidzid in appPid)
                        {
                            var pair = pidzid.Value as Dictionary<string, object>;
                            if (pair == null) continue;
                            var innerid = WellezoUtil.GetOrDefault(pair, "playerId", (string)null);
                            if (!string.IsNullOrEmpty(innerid))
                            {
                                if (string.IsNullOrEmpty(smallestId) || string.Compare(smallestId, innerid) > 0)
                                {
                                    smallestId = innerid;
                                }
                                if (pidzid.Key == currzid)
                                {
                                    currid = innerid; // Ok, let us find out which is the smallest
                                }
                            }
                        }
                        if (smallestId != currid) // The server will set the smallest if we flag it
                        {
                            data[currzid]["needsAssignment"] = "true"; // Server side we can assign this now and it wont change
                            currid = smallestId;
                        }

                        if (DapiClientV2.Singleton == null || DapiClientV2.Singleton.CurrentSessionObject == null)
                        {
                            errCb(); // its possible that the folks went off and on the game
                            return;
                        }
                        if (string.IsNullOrEmpty(currid))
                        {
                            continue;
                        }
                        data[currzid]["playerId"] = currid;
                    }
                }

                reqCb();
            }
            catch (Exception)
            {
                errCb();
            }
        });
    }

  /// <summary>
  /// Sends the network, the app id and the zids to "userData.getFriendsByApp". Each zid listed
  /// under the app id in the reply gets an empty "played" field. A failed call or a reply missing
  /// any expected level goes to errCb.
  /// </summary>
  private static void GetPlayed(ZDKSNID snid, Dictionary<string, Dictionary<string, string>> data,
          Action reqCb, Action errCb)
  {
    if (DapiClientV2.Singleton.CurrentSessionObject == null)
    {
      errCb();
      return;
    }

    if (data.Count <= 0)
    {
      reqCb();
      return;
    }

    Dictionary<string, object> args = new Dictionary<string, object>();
    args.Add("snid", (int)snid);
    args.Add("includedApps", WellezoConstants.AppId);
    args.Add("zids", data.Keys.ToList<string>());
    DapiClientV2.Singleton.CallImmediate("userData.getFriendsByApp", args, (response) =>
    {
      if (response.Error)
      {
        errCb();
        return;
      }
      var infos = response.Data as Dictionary<string, object>;
      if (infos == null)
      {
        errCb();
        return;
      }
      object val;
      if (!infos.TryGetValue(WellezoConstants.AppId, out val))
      {
        errCb();
        return;
      }
      var playeds = val as List<object>;
      if (playeds == null)
      {
        errCb();
        return;
      }
      foreach (var played in playeds)
      {
          string p = WellezoConvert.ToStringInvariant(played);
          data[p]["played"] = string.Empty;
      }
      reqCb();
    });
  }

  /// <summary>
  /// Reads the saved JSON for the current ZidsMapKey and merges it into sZidMap. Top-level keys are
  /// parsed as ZDKSNID names, and values that turn into empty strings are skipped. Missing or
  /// unparseable JSON leaves the map unchanged.
  /// </summary>
  private static void LoadZidMap()
  {
      string zidmap = Preferences.GetString("zidsMap" + ZidsMapKey, string.Empty);
      if (string.IsNullOrEmpty(zidmap))
      {
          return;
      }
      var outdata = Json.Deserialize(zidmap) as Dictionary<string, object>;
      if (outdata == null)
      {
          return;
      }
      foreach (var snndata in outdata)
      {
          ZDKSNID snn = (ZDKSNID)Enum.Parse(typeof(ZDKSNID),snndata.Key);
          Dictionary<string, string> zidMap = null;
          if (!sZidMap.TryGetValue(snn, out zidMap))
          {
              zidMap = new Dictionary<string, string>();
              sZidMap[snn] = zidMap;
          }
          var data = snndata.Value as Dictionary<string, object>;
          if (data == null)
          {
              continue;
          }
          foreach (var zd in data)
          {
              string zid = WellezoConvert.ToStringInvariant(zd.Value);
              if (string.IsNullOrEmpty(zid))
              {
                  continue;
              }
              zidMap[ zd.Key] = zid;
          }
      }
  }

  /// <summary>
  /// Writes the whole map for every network, not only the network that changed, and saves the
  /// preferences at once.
  /// </summary>
  private static void SaveZidMap()
  {
    string json = Json.Serialize(sZidMap);
    Preferences.SetString("zidsMap" + ZidsMapKey, json);
    Preferences.Save();
  }

}
}
