/*
 * Static helpers for the UIRoot/UIPanel interface and for decoded JSON. ShowProgress loads a
 * dialog prefab and parents it, through InitTransform, under the panel that GetRootPanel finds by
 * tag or creates. The typed getters form a chain: GetJsonValueSafely looks up the key,
 * GetJsonStringSafely turns the value into text, and the int, float, long and bool getters parse
 * that text and fall back to their default. ExtractJsonToTable flattens nested JSON into one key
 * table; the other methods cover BGHttpRequest queries, gold and date text, and vector math.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>    
/// GameUtils    
/// </summary>
public class GameUtils : BaseTools
{
    /// <summary>
    /// Selects which progress prefab ShowProgress loads.
    /// </summary>
    public enum ProgressStyle
    {
        STYLE_HORIZONTAL = 0,
        STYLE_WHIRLY = 1,
        STYLE_TIP = 2
    }

    /// <summary>
    /// The Unix epoch converted to local time; NormalizeTimpStamp adds a timestamp to it, so dates
    /// come out in the device's time zone.
    /// </summary>
    private static DateTime dtStart = System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));

    /// <summary>
    /// Unit axes that CalDirectionVector projects onto.
    /// </summary>
    public static Vector3 X_AXIS = new Vector3(1, 0, 0);
    public static Vector3 Y_AXIS = new Vector3(0, 1, 0);
    public static Vector3 Z_AXIS = new Vector3(0, 0, 1);

    /// <summary>    
    /// 显示模糊进度条（进度圈）    
    /// </summary>
    public static ProgressDialog ShowProgress(ProgressStyle style, string msg, VoidDelegate onCancel)
    {
        // Returns null when the style is unknown or the prefab fails to load; otherwise the dialog
        // has its cancel listener set and is already shown.
        GameObject go = null;

        ProgressDialog dialog = null;
        UIPanel popPanel = GetRootPanel();
        if (style == ProgressStyle.STYLE_HORIZONTAL)
        {
            go = Res.LoadGameObject(Res.Prefabs.PREGRESS_HORIZONTAL);
        }
        else if (style == ProgressStyle.STYLE_WHIRLY)
        {
            go = Res.LoadGameObject(Res.Prefabs.PROGRESS_WHIRLY);
        }
        else if (style == ProgressStyle.STYLE_TIP)
        {
            go = Res.LoadGameObject(Res.Prefabs.PROGRESS_TIPS);
        }
        else
        {
            Log.Error("showProgress => unknow style");
            return dialog;
        }
        if (go != null)
        {
            // Parent under the root panel first, so the dialog takes that panel's layer and unit
            // local transform.
            GameUtils.InitTransform(go.transform, popPanel.transform);
            dialog = go.GetComponent<ProgressDialog>();
            dialog.SetOnCancelListener(onCancel);
            dialog.Show();
        }
        return dialog;
    }

    /// <summary>
    /// 初始化新建游戏物体的位置信息
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="parent"></param>
    /// <param name="PosX"></param>
    /// <param name="PosY"></param>
    public static void InitTransform(Transform transform, Transform parent, float PosX = 0, float PosY = 0)
    {
        // Parenting comes first because the local rotation, scale and position set below are
        // relative to the new parent; copying the layer keeps the object on the same layer as its
        // parent.
        transform.parent = parent;
        transform.gameObject.layer = parent.gameObject.layer;
        transform.localRotation = Quaternion.Euler(Vector3.zero);
        transform.localScale = new Vector3(1f, 1f, 1f);
        transform.localPosition = new Vector3(PosX, PosY, 0f);
    }

    public static UIRoot GetUIRoot()
    {
        return GameObject.FindObjectOfType<UIRoot>();
    }

    public static UIPanel GetRootPanel()
    {
        // FindGameObjectWithTag and the tag assignment below both need "RootPanel" defined as a
        // tag in the project, or Unity throws.
        GameObject rootPanel = GameObject.FindGameObjectWithTag("RootPanel");
        if (rootPanel != null)
        {
            return rootPanel.GetComponent<UIPanel>();
        }
        // A panel is created only in play mode, under the scene's UIRoot; in the editor the method
        // logs an error and returns null.
        if (rootPanel == null && Application.isPlaying)
        {
            rootPanel = new GameObject("_rootPanel");
            InitTransform(rootPanel.transform, GameUtils.GetUIRoot().transform);
            rootPanel.tag = "RootPanel";
            return rootPanel.AddComponent<UIPanel>();
        }
        Log.Error("Can not get root panel of current scene.");
        return null;
    }

    /**
     * 安全的获取 Hashtable 的元素
     */
    public static object GetJsonValueSafely(Hashtable data, string key)
    {
        // A null table or an empty key returns string.Empty, while a missing key returns null;
        // GetJsonStringSafely therefore yields "" in the first case and defVal in the second.
        if (data == null || string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }
        object val = null;
        if (data.Contains(key))
        {
            val = data[key];
        }

        return val;
    }
    /// <summary>
    /// 安全的获取 Hashtable 中的字符串元素值
    /// </summary>
    /// <param name="data"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static string GetJsonStringSafely(Hashtable data, string key, string defVal = "")
    {
        object val = GetJsonValueSafely(data, key);
        if (val != null)
        {
            return val.ToString();
        }
        return defVal;
    }

    /// <summary>
    /// 安全的获取 Hashtable 中的整形元素值
    /// </summary>
    public static int GetJsonIntSafely(Hashtable data, string key, int defVal = 0)
    {
        int val = defVal;
        // Empty text from any cause gives defVal; "12" gives 12, while "abc" or an out-of-range
        // number is logged and gives defVal.
        string strVal = GetJsonStringSafely(data, key, string.Empty);
        if (string.IsNullOrEmpty(strVal))
        {
            return val;
        }
        try
        {
            val = int.Parse(strVal);
        }
        catch (Exception e)
        {
            Log.Error(e.StackTrace);
            val = defVal;
        }
        return val;
    }

    /// <summary>
    /// 安全的获取 Hashtable 中的Float元素值
    /// </summary>
    public static float GetJsonFloatSafely(Hashtable data, string key, float defVal = 0)
    {
        float val = defVal;
        string strVal = GetJsonStringSafely(data, key, string.Empty);
        if (string.IsNullOrEmpty(strVal))
        {
            return val;
        }
        try
        {
            // float.Parse follows the current culture, so whether "1.5" parses depends on that
            // culture's decimal separator.
            val = float.Parse(strVal);
        }
        catch (Exception e)
        {
            Log.Error(e.StackTrace);
            val = defVal;
        }
        return val;
    }

    /// <summary>
    /// 安全的获取 Hashtable 中的长整形元素值
    /// </summary>
    public static long GetJsonLongSafely(Hashtable data, string key, long defVal = 0)
    {
        long val = defVal;

        string strVal = GetJsonStringSafely(data, key, string.Empty);
        if (string.IsNullOrEmpty(strVal))
        {
            return val;
        }
        try
        {
            val = long.Parse(strVal);
        }
        catch (Exception e)
        {
            Log.Exception(e);
            val = defVal;
        }
        return val;
    }

    /// <summary>
    /// 安全的获取 Hashtable 中的布尔值元素
    /// </summary>
    public static bool GetJsonBoolSafely(Hashtable data, string key, bool defVal = false)
    {
        bool val = defVal;

        string strVal = GetJsonStringSafely(data, key, string.Empty);
        if (string.IsNullOrEmpty(strVal))
        {
            return val;
        }

        try
        {
            // Accepts "true" or "false" in any letter case; any other text is tried as an integer,
            // so "1" gives true, "0" or "-3" gives false, and "yes" logs the first exception and
            // gives defVal.
            val = bool.Parse(strVal);
        }
        catch (Exception e)
        {
            try
            {
                val = (int.Parse(strVal) > 0);
            }
            catch
            {
                Log.Error(e.StackTrace);
                val = defVal;
            }
        }
        return val;
    }

    public static int ExecQuery(string url, HttpRequestCallBack callback = null, BGHttpRequest.RequestType type = BGHttpRequest.RequestType.TEXT, bool needCache = false)
    {
        // needCache is inverted before it is passed on, and the int that simpleRequest returns
        // goes back to the caller unchanged.
        return BGHttpRequest.simpleRequest(callback, type, url, false, !needCache);
    }

    public static void CancelHttpQuery(int handlerid)
    {
        try
        {
            // Errors from cancelling are logged and swallowed, so a stale handler id does not
            // reach the caller.
            BGHttpRequest.cancelRequest(handlerid);
        }
        catch (Exception e)
        {
            Log.Exception(e);
        }
    }

    public static string GetQueryGameInfoUrl()
    {
        return GameConfigs.sgHttpServerUrl + PlayerManager.playerInfoQueryParam + "&debug=tester";
    }

    /**
     * 提取json数据到 hashtable
     * dest key 为json的content key
     */
    public static void ExtractJsonToTable(string jsonStr, Hashtable dest)
    {
        // jsonStr must decode to a JSON object; any other JSON decodes to a non-Hashtable, data
        // becomes null and the foreach throws.
        Hashtable data = MiniJSON.jsonDecode(jsonStr) as Hashtable;
        foreach (string key in data.Keys)
        {
            object value = data[key];
            // A nested object is encoded back to text and flattened into the same dest, so only
            // leaf keys survive; with {"a":1,"b":{"a":2}} both leaves write "a", and which one
            // wins depends on Hashtable enumeration order.
            if (value is Hashtable)
            {
                ExtractJsonToTable(MiniJSON.jsonEncode(value), dest);
            }
            else if (value is ArrayList)
            {
                for (int i = 0; i < (value as ArrayList).Count; i++)
                {
                    // A string element is decoded as JSON text itself, and any other element is
                    // encoded first, so each element must be a JSON object.
                    ExtractJsonToTable((value as ArrayList)[i] as string ?? MiniJSON.jsonEncode((value as ArrayList)[i]), dest);
                }
            }
            else
            {
                if (dest.ContainsKey(key))
                {
                    dest[key] = value;
                }
                else
                {
                    dest.Add(key, value);
                }
            }
        } // end foreach
    }

    /**
     * 提取json数据到 hashtable
     * dest key 为json的content key
     * 
     * 建议的调用顺序：
     *  Dictionary<string, string> dest = new Dictionary<string, string>();
        for (int i = 0; i < actionResults.Count; ++i)
        {
            // 提取dest 时使用的语句
            GameUtils.ExtractJsonToTable(actionResults[i] as string, dest);
        }
     */
    public static void ExtractJsonToTable(string jsonStr, Dictionary<string, string> dest)
    {
        // Flattens into a temporary Hashtable first, then copies values as strings; null leaves
        // are skipped, so an existing entry for that key in dest keeps its old value.
        Hashtable data = new Hashtable();
        ExtractJsonToTable(jsonStr, data);

        foreach (string key in data.Keys)
        {
            if (data[key] != null)
            {
                if (dest.ContainsKey(key))
                {
                    dest[key] = data[key].ToString();
                }
                else
                {
                    dest.Add(key, data[key].ToString());
                }
            }
        }
    }

    public static string BytesToHexString(byte[] bytes)
    {
        string ret = string.Empty;
        if (bytes == null)
        {
            return string.Empty;
        }
        for (int i = 0; i < bytes.Length; i++)
        {
            // Two uppercase hex digits per byte, e.g. {0x0A, 0xFF} gives "0AFF".
            ret += bytes[i].ToString("X2");
        }
        return ret;
    }

    public static string BytesToChatArray(byte[] bytes)
    {
        if (bytes == null)
        {
            return string.Empty;
        }
        char[] data = new char[bytes.Length];
        for (int i = 0; i < bytes.Length; i++)
        {
            // Each byte becomes the char with the same code (0 to 255); there is no UTF-8
            // decoding, so a multi-byte sequence turns into several chars.
            data[i] = Convert.ToChar(bytes[i]);
        }
        return new string(data);
    }

    /**
     * 轮盘用的 金额格式化方法
     */
    public static string NormalizeGoldStr(long golds)
    {
        if (golds == 0)
        {
            return "0";
        }
        string retStr = string.Empty;
        string kStr = string.Empty;
        string mStr = string.Empty;
        int thousand = 1000;
        long m = 100000000;
        // Whole multiples of m are written with an M suffix before the remainder is taken.
        if (golds >= m)
        {
            mStr = (golds - golds % m) / m + "M";
        }
        golds %= m;
        // golds / thousand is integer division done before the float conversion, so 3500 gives 3
        // and the text "3K"; the hundreds are dropped.
        float thousands = golds / thousand;
        if (thousands > 0)
        {
            kStr = thousands.ToString() + "K";
        }
        return mStr + retStr + kStr;
    }

    /// <summary>
    /// 格式化时间戳
    /// </summary>
    /// <returns>The timp stamp.</returns>
    /// <param name="timpStamp">Timp stamp.</param>
    public static string NormalizeTimpStamp(long timpStamp)
    {
        // Seconds are converted to ticks (10,000,000 per second); e.g. 86400 gives the day after
        // the epoch in local time, formatted as yyyy-MM-dd.
        Int64 lTime = timpStamp * 10000000;
        TimeSpan toNow = new TimeSpan(lTime);
        return dtStart.Add(toNow).ToString("yyyy-MM-dd");
    }

    public static T GetAddComponentExt<T>(GameObject gObj) where T : Component
    {
        T comp = gObj.GetComponent<T>();
        // Outside play mode nothing is added, so the result can be null there.
        if (comp == null && Application.isPlaying)
        {
            comp = gObj.AddComponent<T>();
        }

        return comp;
    }

    #region Quaternion and Vector conversion

    /// <summary>
    /// angle is in radians because Mathf.Sin and Mathf.Cos take radians; e.g. angle π about (0,0,5)
    /// gives the quaternion (0,0,1,0).
    /// </summary>
    public static Quaternion QuatFromAngleAxis(float angle, Vector3 axis)
    {
        Quaternion quat = new Quaternion();
        float _x, _y, _z;
        CalDirectionVector(axis, out _x, out _y, out _z);
        float sinHalfAlpha = Mathf.Sin(angle / 2);
        quat.Set(_x * sinHalfAlpha, _y * sinHalfAlpha, _z * sinHalfAlpha, Mathf.Cos(angle / 2));
        return quat;
    }

    public static void CalDirectionVector(Vector3 vec, out float directionX, out float directionY, out float directionZ)
    {
        // Dot products with the unit axes are the components of the normalized vector; a zero
        // vector normalizes to zero, so all three outputs are 0.
        Vector3 normalizedVector = vec.normalized;
        directionX = Vector3.Dot(normalizedVector, X_AXIS);
        directionY = Vector3.Dot(normalizedVector, Y_AXIS);
        directionZ = Vector3.Dot(normalizedVector, Z_AXIS);
    }
    #endregion

    /// <summary>
    /// Aplys the local position offset.
    /// </summary>
    /// <param name="target">Target.</param>
    /// <param name="offset">Offset.</param>
    public static void MoveBy(Transform target, Vector3 direction, float offset)
    {
        target.localPosition = MoveBy(target.localPosition, direction, offset);
    }

    /// <summary>
    /// Aplys the local position offset.
    /// </summary>
    /// <param name="target">Target.</param>
    /// <param name="offset">Offset.</param>
    public static Vector3 MoveBy(Vector3 target, Vector3 direction, float offset)
    {
        Assertor.Assert(true);
        // Only the direction's orientation counts, not its length; direction (0,2,0) with offset 3
        // moves y by 3.
        Vector3 moveTo = target + offset * Vector3.Normalize(direction);
        return moveTo;
    }

    public static void MoveTo(Transform target, Vector3 destPos)
    {
        target.localPosition = destPos;
    }

    public static float Angle(Vector3 fromDirection, Vector3 toDirection)
    {
        fromDirection = Vector3.Normalize(fromDirection);
        toDirection = Vector3.Normalize(toDirection);
        Vector3 normal = Vector3.Cross(fromDirection, toDirection);
        // Vector3.Angle is unsigned (0 to 180); the sign comes from the z of the cross product, so
        // X to Y gives +90 and Y to X gives -90.
        float sign = (normal.z < 0) ? -1.0f : 1.0f;
        return sign * Vector3.Angle(fromDirection, toDirection);
    }

    public static void SetAlpha(GameObject gObj, float alpha)
    {
        // Alpha is clamped first, e.g. 1.5 becomes 1; the object's own UIRect takes priority over
        // one in its children, and with neither found nothing changes.
        alpha = Mathf.Clamp01(alpha);
        UIRect comp = gObj.GetComponent<UIRect>();

        if (comp == null)
        {
            comp = gObj.GetComponentInChildren<UIRect>();
        }
        if (comp != null)
        {
            comp.alpha = alpha;
        }
    }

    public static void GetAvatarByName(string username, TextureDelegate onGetTexture, bool needCache = false)
    {
        string headUrl = GameConfigs.GetAvatarByUserName(username);
        // onGetTexture runs only when the response is a Texture; a null or non-texture result is
        // logged and no callback is made.
        ExecQuery(headUrl, (data) =>
        {
            if (data == null)
            {
                Log.Error("Can not get Avatar");
                return;
            }
            Texture texture = data as Texture;
            if (texture == null)
            {
                Log.Error("Can not get Avatar");
                return;
            }

            if (onGetTexture != null)
            {
                onGetTexture(texture);
            }

        }, BGHttpRequest.RequestType.IMAGE, needCache);
    }

    /// <summary>
    /// 合并2个数组
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="first"></param>
    /// <param name="second"></param>
    /// <returns></returns>
    public static T[] MergeArray<T>(T[] first, T[] second)
    {
        // The result holds all of first followed by all of second; either array being null throws.
        T[] array = new T[first.Length + second.Length];
        first.CopyTo(array, 0);
        second.CopyTo(array, first.Length);
        return array;
    }

}// end class
