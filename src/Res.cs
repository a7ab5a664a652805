/*
 * Maps named prefabs to paths under a Resources folder and loads them through a reference-counted,
 * two-level cache. Load looks first in the pending dictionary, which holds resources still in use.
 * It then looks in the CacheQueue of released resources, created with capacity 20, and only then
 * calls Resources.Load. Dump destroys an instance after a short delay and decrements the count.
 * When the count reaches zero the entry moves from pending to the queue, where a later Load can
 * revive it without touching disk. Each cached Load should therefore be paired with one Dump of
 * the same path.
 */
using UnityEngine;
using System.Collections.Generic;

public class Res
{
    /// <summary>
    /// prefab's count limit in cache
    /// </summary>
    private const int _maxCaching = 20;
    /// <summary>
    /// mapping table between prefab's file path and description name
    /// </summary>
    static Dictionary<Prefabs, string> prefabsMap;

    #region loaded resources -- inner prefabs
    /// <summary>
    /// Keys of prefabsMap. Only PREFABS_NONE has no path registered: LoadGameObject returns null
    /// for it, while Load and Dump throw on the dictionary lookup.
    /// </summary>
    public enum Prefabs
    {
        LOGIN_FOR_ALPHA_TEST,
        PREFABS_NONE, // none prefab, only for parameteric evaluation

        // public
        PROGRESS_WHIRLY, // p2. whirly icon top right of screen 
        PREGRESS_HORIZONTAL, // p2. horizontal progress bar when in loading assets, it always display on screen botom
        PROGRESS_TIPS, // p2. tips when in loading scene
        TOAST,
        PromptDialogBox,

        // in----Pannels
        SETTING_PANEL,
        STORE_PANEL,
        GOODS_ITEM,
        VIP_GOODS_ITEM,
        VIP_PANEL, // p3. vip panel 
        TASK_PANEL,
        TASK_ITEM,
        USER_INFO_PANEL,
        ENEMY_INFO_PANEL,
        ROULETTE_PANEL,
        SLOTS_PANEL,
        GIFT_PANEL,
        FRIENDS_PANEL,
        HELP_PANEL,
        RATE_PANEL,
        MAIL_ITEM,
        FRIEND_ITEM,
        FRIEND_SEATCH_ITEM,
        RANKING_FRAME,
        RANKING_ITEM,
        GAME_UPDATOR,
        CHANGE_NAME_ERROR,
        SlotsInstructionUI,
        RewardName,

        // in----Pannels
        TRADITIONA_ROOM,
        CHAT_MSG_ITEM,
        MOVING_RAY,
        ATL_EXPRESSION,
        ATL_EMOJI_ANIM,
        ATL_EXPRESSION_ANIM,
        AgentPanel,
        AgentChipsPanel,
        GrantsFrame,
        How_BuyChips
    };
    #endregion

    #region working scenes
    // contains Scene's String name of working scenes
    public struct scenes 
    {
        public const string LOGIN_SCENE = "LoginScene";
        public const string HALL_SCENE = "HallScene";
        public const string GAME_SCENE = "GameScene";
        public const string LOADING_SCENE = "LoadingScene";
    }
    #endregion

    /// <summary>
    /// Runs once before Res is first used. Dictionary.Add throws on a duplicate key, so each enum
    /// value can be registered only once. Paths follow the Resources.Load convention: relative to a
    /// Resources folder, without file extension.
    /// </summary>
    static Res()
    {
        // mapping cache key to resource path
        prefabsMap = new Dictionary<Prefabs, string>();
        prefabsMap.Add(Prefabs.LOGIN_FOR_ALPHA_TEST, "Prefabs/Login/Login4Test");
        prefabsMap.Add(Prefabs.PROGRESS_WHIRLY, "Prefabs/ProgressWhirly");
        prefabsMap.Add(Prefabs.PREGRESS_HORIZONTAL, "Prefabs/ProgressHorizontal");
        prefabsMap.Add(Prefabs.PROGRESS_TIPS, "Prefabs/TipsLoading");
        prefabsMap.Add(Prefabs.TOAST, "Prefabs/Toast");
        prefabsMap.Add(Prefabs.SETTING_PANEL, "Prefabs/Settings/SettingsPanel");
        prefabsMap.Add(Prefabs.STORE_PANEL, "Prefabs/Store/StorePanel");
        prefabsMap.Add(Prefabs.GOODS_ITEM, "Prefabs/Store/GoodsItem");
        prefabsMap.Add(Prefabs.VIP_GOODS_ITEM, "Prefabs/Store/VIPCardItem");
        prefabsMap.Add(Prefabs.VIP_PANEL, "Prefabs/VIP/VIPPanel");
        prefabsMap.Add(Prefabs.TASK_PANEL, "Prefabs/Task/TaskPanel");
        prefabsMap.Add(Prefabs.TASK_ITEM, "Prefabs/Task/TaskItem");
        prefabsMap.Add(Prefabs.USER_INFO_PANEL, "Prefabs/UserInfo/UserInfoPanel");
        prefabsMap.Add(Prefabs.ENEMY_INFO_PANEL, "Prefabs/UserInfo/EnemyInfoPanel");
        prefabsMap.Add(Prefabs.ROULETTE_PANEL, "Prefabs/Roulette");
        prefabsMap.Add(Prefabs.SLOTS_PANEL, "Prefabs/SlotsPanel");
        prefabsMap.Add(Prefabs.GIFT_PANEL, "Prefabs/GiftPackPanel");
        prefabsMap.Add(Prefabs.FRIENDS_PANEL, "Prefabs/Panels/Friend/FriendPanel");
        prefabsMap.Add(Prefabs.FRIEND_ITEM, "Prefabs/Panels/Friend/FriendItem");
        prefabsMap.Add(Prefabs.FRIEND_SEATCH_ITEM, "Prefabs/Panels/Friend/FriendSearchItem");
        prefabsMap.Add(Prefabs.RANKING_FRAME, "Prefabs/Panels/Ranking/RankingPanel");
        prefabsMap.Add(Prefabs.RANKING_ITEM, "Prefabs/Panels/Ranking/RankingItem");
        prefabsMap.Add(Prefabs.GAME_UPDATOR, "Prefabs/Panels/CheckVerPanel");
        prefabsMap.Add(Prefabs.HELP_PANEL, "Prefabs/Panels/HelpPanel");
        prefabsMap.Add(Prefabs.RATE_PANEL, "Prefabs/Panels/RatePanel");
        prefabsMap.Add(Prefabs.MAIL_ITEM, "Prefabs/Panels/Email/MailItem");

        //traditional room
        prefabsMap.Add(Prefabs.TRADITIONA_ROOM, "Prefabs/TradRoom");

        //chatmsg
        prefabsMap.Add(Prefabs.CHAT_MSG_ITEM, "Prefabs/InGame/ChatMsgItem");
        prefabsMap.Add(Prefabs.MOVING_RAY, "Prefabs/InGame/MovingRay");
        prefabsMap.Add(Prefabs.ATL_EXPRESSION, "Atlas/Atl_Expressions");

        prefabsMap.Add(Prefabs.ATL_EMOJI_ANIM, "Atlas/Atl_Emoji_Anim_2");

        prefabsMap.Add(Prefabs.CHANGE_NAME_ERROR, "Prefabs/ChangeNameError");

        prefabsMap.Add(Prefabs.PromptDialogBox, "Prefabs/PromptDialogBox");

        prefabsMap.Add(Prefabs.SlotsInstructionUI, "Prefabs/SlotsInstructionUI");

        prefabsMap.Add(Prefabs.RewardName, "Prefabs/RewardName");

        prefabsMap.Add(Prefabs.ATL_EXPRESSION_ANIM, "Atlas/Atl_Expression_Anim");

        prefabsMap.Add(Prefabs.AgentPanel, "Prefabs/AgentPrefab/Agent");
        prefabsMap.Add(Prefabs.AgentChipsPanel, "Prefabs/AgentPrefab/AgentChipsPanel");

        prefabsMap.Add(Prefabs.GrantsFrame, "Prefabs/Grants/GrantsFrame");
        prefabsMap.Add(Prefabs.How_BuyChips, "Prefabs/Grants/How_BuyChips");
            
        // The caches are created here, after the map, because Load and Dump use both containers
        // unconditionally.
        _cachedResources = new CacheQueue(_maxCaching);
        _pendingResources = new Dictionary<string, ResCache>();
    }

    /// <summary>
    /// LRU caching resource
    /// </summary>
    public class ResCache
    {
        public Object resource;
        public string name;
        /// <summary>
        /// Counts Loads not yet matched by a Dump. The entry stays in _pendingResources while this
        /// is above zero and is queued when it drops to zero.
        /// </summary>
        public int reference = 0;
    }

    /// <summary>
    /// Holds released entries for reuse; DeQueue(string) finds an entry by its path and removes it
    /// from the queue.
    /// </summary>
    public class CacheQueue : CircularQueue<ResCache>
    {
        public CacheQueue(int capacity)
            : base(capacity)
        {

        }

        public ResCache DeQueue(string prefab)
        {
            if (string.IsNullOrEmpty(prefab))
            {
                return null;
            }

            // Linear scan in the queue's enumeration order. The index is counted from 1 and
            // includes null slots, so a match on the first element passes 1 to DeQueueAtSeq.
            IEnumerator<ResCache> enumerator = GetEnumerator();
            int index = 0;
            while (enumerator.MoveNext())
            {
                index++;
                ResCache cache = enumerator.Current;
                if (cache == null)
                {
                    continue;
                }
                if (prefab.Equals(cache.name))
                {
                    Log.Error("ResCache Name:" + cache.name + ", index:" + index);
                    return DeQueueAtSeq(index);
                }
            }
            return null;
        }
    }

    private static CacheQueue _cachedResources;
    private static Dictionary<string, ResCache> _pendingResources;

    public static CacheQueue CachedResource
    {
        get
        {
            return _cachedResources;
        }
    }

    public static Dictionary<string, ResCache> PendingResources
    {
        get
        {
            return _pendingResources;
        }
    }

    /// <summary>
    /// Example: two Loads of "Prefabs/Toast" read the disk once; the second returns the same Object
    /// with reference 2. The first Dump drops it to 1 and the entry stays pending. The second Dump
    /// drops it to 0 and queues it. A third Load takes it back from the queue with reference 1.
    /// </summary>
    public static Object Load(string prefab, bool cached = true)
    {
        if (string.IsNullOrEmpty(prefab))
        {
            return null;
        }

        ResCache cache = null;
        // A pending hit returns the shared Object and bumps its count even when cached is false.
        if (_pendingResources.ContainsKey(prefab))
        {
            cache = _pendingResources[prefab];
            cache.reference = cache.reference + 1;
            return cache.resource;
        }

        cache = _cachedResources.DeQueue(prefab);
        if (cache != null)
        {
            cache.reference = cache.reference + 1;
            _pendingResources.Add(cache.name, cache);
            return cache.resource;
        }

        // With cached false or a null result nothing is tracked, so a later Dump of this path logs
        // an error and returns false unless the path is queued.
        Object res = Resources.Load(prefab);
        if (cached && res != null)
        {
            cache = new ResCache();
            cache.resource = res;
            cache.name = prefab;
            cache.reference = cache.reference + 1;
            _pendingResources.Add(prefab, cache);
        }

        return res;
    }

    public static Object Load(Prefabs prefab, bool cached = true)
    {
        // Throws KeyNotFoundException for names with no path registered, such as PREFABS_NONE;
        // every enum value used here needs an entry in the static constructor.
        return Load(prefabsMap[prefab], cached);
    }

    private static GameObject LoadGameObjectInternal(string path, bool cached = true)
    {
        Object prefab = Load(path, cached);
        if (prefab == null)
        {
            return null;
        }
        // Instantiate returns a clone; the source prefab stays referenced by the cache until Dump
        // is called with the same path.
        return Object.Instantiate(prefab) as GameObject;
    }

    public static GameObject LoadGameObject(Prefabs prefab, bool cached = true)
    {
        // PREFABS_NONE has no map entry, so it is handled here before the lookup would throw.
        if (prefab == Prefabs.PREFABS_NONE)
        {
            return null;
        }
        GameObject res = LoadGameObjectInternal(prefabsMap[prefab], cached);

        return res;
    }

    public static bool Dump(Prefabs prefab, GameObject gObj)
    {
        // Throws KeyNotFoundException for PREFABS_NONE, which has no path.
        return Dump(prefabsMap[prefab], gObj);
    }

    /// <summary>
    /// gObj may be null to release a reference without destroying anything. Returns false only when
    /// the path is neither pending nor queued.
    /// </summary>
    public static bool Dump(string prefab, GameObject gObj)
    {
        if (gObj != null)
        {
            // Destruction happens half a second later, but the cache bookkeeping below happens
            // immediately.
            GameObject.Destroy(gObj, 0.5f);
        }

        ResCache cache = null;
        if (_pendingResources.ContainsKey(prefab))
        {
            cache = _pendingResources[prefab];
            cache.reference = cache.reference - 1;
            // Only the release that brings the count to zero moves the entry to the queue. Earlier
            // releases leave it pending for other users.
            if (cache.reference <= 0)
            {
                _pendingResources.Remove(prefab);
                _cachedResources.EnQueue(cache);
            }
        }
        else
        {
            // A path that is no longer pending is searched for in the queue. If found, it is
            // removed and not re-enqueued, and the method still returns true after logging.
            cache = _cachedResources.DeQueue(prefab);
            if (cache != null)
            {
                Log.Error("Dump Wrong, resource already have been dumped.");
            }
        }

        if (cache == null)
        {
            Log.Error("Dump Wrong, no resouce loaded.");
            return false;
        }

        return true;
    }
}
