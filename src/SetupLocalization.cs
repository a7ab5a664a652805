/*
 * Loads every language table at start and applies one through Localization.Set when
 * OnLanguageChanged runs. Start parses each TextAsset in languages into a key dictionary and asks
 * the host platform for the device language through ExternalInterface. OnLanguageChanged then
 * applies curruntLanguage on its first call and, after that, the value picked in the current
 * UIPopupList. GetLangIndex links a language name to the cached dictionary at the same index as
 * the TextAsset of that name.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

/// <summary>
/// 多语言支持
/// </summary>
public class SetupLocalization : MonoBehaviour
{
    public TextAsset[] languages;
    [HideInInspector]
    public string curruntLanguage;

    /// <summary>
    /// Index i holds the parsed contents of languages[i]; GetLangIndex relies on the two arrays
    /// staying aligned.
    /// </summary>
    private Dictionary<string, string>[] _cachedLangDictionary;

    /// <summary>
    /// True until the first OnLanguageChanged call, which pushes curruntLanguage into the popup
    /// instead of reading from it.
    /// </summary>
    private bool isOnceOpen = true;

    void Start()
    {
        _cachedLangDictionary = new Dictionary<string, string>[languages.Length];
        for (int i = 0; i < languages.Length; i++)
        {
    
            ByteReader reader = new ByteReader(languages[i]);
            _cachedLangDictionary[i] = reader.ReadDictionary();
        }

        Debug.Log("=======curruntLanguage==============UIPopupList==" + curruntLanguage);
        // The callback maps "zh-Hans" to zh_CN, "zh-Hant" or "zh-HK" to zh_TW, any other code to
        // English, and a null reply to zh_CN; the reply must be a JSON object that has an
        // appleLang field.
        ExternalInterface.callExtern(ExternalInterface.ExternalInterfaceCallbackType.GetCurrentLanguage, (data) =>
        {
            Debug.Log("========Date language=========" + data);
            if (data != null)
            {

                Hashtable tabel = MiniJSON.jsonDecode(data) as Hashtable;
                string deviceLanguage = tabel["appleLang"].ToString();
                Debug.Log("=============locallanguage==================" + deviceLanguage);
                if ("zh-Hans".Equals(deviceLanguage))
                {
                    curruntLanguage = "zh_CN";
                }
                else if ("zh-Hant".Equals(deviceLanguage) || "zh-HK".Equals(deviceLanguage))
                {
                    curruntLanguage = "zh_TW";
                    Debug.Log("================zh_TW=======================");
                }
                else
                {
                    Debug.Log("================English=======================");
                    curruntLanguage = "English";
                }

            }
            else
            {
                Debug.Log("================zh_CN=======================");
                curruntLanguage = "zh_CN";
            }
        });
        curruntLanguage = "zh_TW";
        Debug.Log("=====SetupLocalization=== Start curruntLanguage=========" + curruntLanguage);
    }



    public void OnLanguageChanged()
    {
        Debug.Log("=========OnLanguageChanged==============="+curruntLanguage);
        if (isOnceOpen)
        {
            // UIPopupList.current is used here without a null check, so the first call must come
            // from a popup event.
            UIPopupList.current.value = curruntLanguage;
            //只生效执行一次
            isOnceOpen = false;
            Localization.Set(curruntLanguage, _cachedLangDictionary[GetLangIndex(curruntLanguage)]);
        }
        else
        {
            //在游戏中切换语言
            if (UIPopupList.current != null)
            {
                // Later calls take the language the user picked in the popup and apply the
                // matching cached dictionary.
                curruntLanguage = UIPopupList.current.value;
                UIPopupList.current.value = curruntLanguage;
                Localization.Set(curruntLanguage, _cachedLangDictionary[GetLangIndex(curruntLanguage)]);


            }
        }
    }

    private int GetLangIndex(string langName)
    {
        // An empty name, or a name that matches no TextAsset name, falls back to index 0, so the
        // first language table acts as the default; null entries in languages are skipped.
        if (string.IsNullOrEmpty(langName))
        {
            return 0;
        }

        for (int i = 0; i < languages.Length; ++i)
        {
            TextAsset textAsset = languages[i];
            if (textAsset == null)
            {
                continue;
            }
            if (langName.Equals(textAsset.name))
            {
                return i;
            }
        }
        return 0;
    }
}
