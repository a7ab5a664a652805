/*
 * Lets a player send a bug report to a help-center web service and open that service's feedback
 * page. SendBugReport rejects empty input, shows the Loading object and starts the PostBug
 * coroutine. PostBug posts a form body to the "feedback_post" endpoint, reads the JSON reply,
 * hides Loading and shows a success or failure dialog. GoToFeedbackCenter builds a query for the
 * "help" page and passes the full URL to ExternalInterface. Both requests use the configured base
 * URL and the same player fields.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HelpFrame : UIFrame {

    /// <summary>
    /// 帮助页面
    /// </summary>
    public UIInput bugContent;
    public GameObject Loading;

    private static string HELP_CENTER_URL { get { return GameConfigs.sHelpCenterUrl; } }

    public void SendBugReport() {
        if (string.IsNullOrEmpty(this.bugContent.value)) {
            AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform)
                                    //提示：bug内容不可为空
                                    .SetContent(Localization.Get("empty_bug_hint"))
                                    .SetNegativeButton(false, null)
                                    .SetPositiveButton(true, null)
                                    .Show();
            return;
        }

        // Loading stays visible until PostBug finishes; both of its outcome branches hide it
        // again.
        Loading.SetActive(true);
        StartCoroutine(PostBug());
    }

    /// <summary>
    /// Null or empty input is returned unchanged; other text is URL-escaped so that an '&amp;' or
    /// '=' in a nickname or report cannot split the form into extra fields.
    /// </summary>
    private static string EscapeFormValue(string value) {
        return string.IsNullOrEmpty(value) ? value : WWW.EscapeURL(value);
    }

    IEnumerator PostBug() {
        string url = HELP_CENTER_URL + "feedback_post";
        System.Text.StringBuilder paramBuilder = new System.Text.StringBuilder();
        // Only uname and txtText are escaped; every other value is added raw, so it must not
        // contain '&' or '='.
        paramBuilder.Append("lang=" + Localization.language)
                    .Append("&")
                    .Append("gid=" + 26)
                    .Append("&")
                    .Append("uid=" + PlayerManager.PlayerInfo.Uid)
                    .Append("&")
                    .Append("uname=" + EscapeFormValue(PlayerManager.PlayerInfo.nickname))
                    .Append("&")
                    .Append("pf=facebook")
                    .Append("&")
                    .Append("cboType=4")
                    .Append("&")
                    .Append("txtText=" + EscapeFormValue(this.bugContent.text));
        // Passing post data makes WWW send a POST rather than a GET.
        byte[] postData = System.Text.Encoding.UTF8.GetBytes(paramBuilder.ToString());
        WWW postReq = new WWW(url, postData);
        Debug.Log(postReq.url + paramBuilder.ToString());
        yield return postReq;

        bool successed = false;
        // A report counts as sent only when there is no transport error, the reply decodes to a
        // Hashtable, and its "status" is 1. A missing status uses the default 0 and counts as a
        // failure.
        if (postReq.error == null) {
            {//解析
                Hashtable result = MiniJSON.jsonDecode(postReq.text) as Hashtable;
                Debug.Log("Report Bug result:" + postReq.text);
                if (result != null) {
                    int status = GameUtils.GetJsonIntSafely(result, "status", 0);
                    if (status == 1) {
                        successed = true;
                    } else {
                        successed = false;
                    }
                } else {
                    successed = false;
                }
            }
        } else {
            Log.Error("Report Bug Failed:" + postReq.error);
            successed = false;
        }
        if (successed) {
            Loading.SetActive(false);
            AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform)
                                   //提示：提交成功
                                   .SetContent(Localization.Get("bug_report_succ"))
                                   .SetNegativeButton(false, null)
                                   .SetPositiveButton(true, delegate(GameObject go) {
                                       // The input is cleared only after the success dialog is
                                       // confirmed; after a failure the text stays so the player
                                       // can retry.
                                       bugContent.value = string.Empty;
                                   })
                                   .Show();
        } else {
            Loading.SetActive(false);
            AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform)
                    //提示：提交失败
                    .SetContent(Localization.Get("bug_report_failed"))
                    .SetNegativeButton(false, null)
                    .SetPositiveButton(true, null)
                    .Show();
        }
    }

    /// <summary>
    /// 进入反馈中心
    /// </summary>
    public void GoToFeedbackCenter() {
        string url = HELP_CENTER_URL + "help";
        string lang;
        // "English" is sent as "en_US"; any other language name is passed unchanged.
        if (Localization.language == "English") {
            lang = "en_US";
        } else {
            lang = Localization.language;
        }
        // These values are not escaped here. They are put into a key-value hash, and the string
        // returned by EncryptLoginVars is appended after '?'.
        string query = StringTools.EncryptLoginVars(DataUtil.Hash(new object[] {
                  "lang", lang,
                  "gid", "26",
                  "uid", PlayerManager.PlayerInfo.Uid,
                  "uname", PlayerManager.PlayerInfo.nickname,
                  "pf", "facebook"
                }));
        ExternalInterface.StartFeedbackPage(url + "?" + query);
    }
}
