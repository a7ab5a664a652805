/*
 * Shows the new-version dialog. ShowGameUpdate opens the frame and fills its labels, URL and force
 * flag. GoUpdate opens the update, and UpdateLatelly either closes the dialog or, for a forced
 * update, asks whether to quit the application.
 */
using System;
using UnityEngine;
using EventHandler = UIEventListener;
using Hashtable = System.Collections.Hashtable;

public class VersionUpdator : UIFrame
{
    [HideInInspector]
    public string updateUrl = string.Empty;

    public UILabel newVersion;

    public UILabel updateInfo;

    [HideInInspector]
    public bool forceUpdate = false;

    public void GoUpdate()
    {

        // With no URL, the request is passed to ExternalInterface.callExtern instead of being
        // opened with Application.OpenURL.
        if (string.IsNullOrEmpty(updateUrl))
        {
            ExternalInterface.callExtern(100, null, this.updateUrl);
        }
        else
        {
            Application.OpenURL(updateUrl);
        }
    }

    public void UpdateLatelly()
    {
        // A forced update cannot simply be dismissed. The positive button of the alert quits the
        // application, and the negative button is given no handler.
        if (this.forceUpdate)
        {
            AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform)
                              .SetContent(Localization.Get("force_update_hint"))
                              .SetNegativeButton(true, null)
                              .SetPositiveButton(true, delegate(GameObject sender)
                              {
                                  Application.Quit();
                              })
                              .Show();
        }
        else
        {
            CloseFrame(false);
        }
    }
    private static EventHandler.VoidDelegate hc;

    public static VersionUpdator ShowGameUpdate(string newVersion,
        string updateInfo, string updateUrl = null, bool isForceUpdate = false)
    {
        VersionUpdator gameUp
            = (VersionUpdator)UIFrame.ShowFrame(Res.Prefabs.GAME_UPDATOR,
                GameUtils.GetRootPanel().transform,
                UIFrame.ShowStyle.STYLE_DROP_DOWN_UP);

        gameUp.newVersion.text = "ver " + newVersion;
        gameUp.updateInfo.text = updateInfo;
        // Null is stored as given, which sends GoUpdate down the ExternalInterface branch.
        gameUp.updateUrl = updateUrl;
        gameUp.forceUpdate = isForceUpdate;

        return gameUp;
    }

}
