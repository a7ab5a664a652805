/*
 * Shows a rating code fetched from the server when the frame becomes active, and opens the
 * configured rating page on request.
 */
using System.Collections;
using UnityEngine;

public class RateFrame : UIFrame {
    
    public const string Rate_Code_URL = "mobile/rateapp.php";

    public UILabel rateCode;

	public override void OnActive () {
	
		base.OnActive ();
		
        // This placeholder stays if the reply is null, is not a JSON object or has an empty "sign"
        // field; only a non-empty sign replaces it.
        rateCode.text = Localization.Get("rate_getting_code");
        GameUtils.ExecQuery(
                GameConfigs.sgHttpServerUrl + "/" + Rate_Code_URL + "?sk=" + PlayerManager.cachedSession,
                delegate(object data) {
                    if (data == null) {                     
                        return;
                    }

                    // Decode it
                    Hashtable infoDict = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
                    if (infoDict == null) {                 
                        return;
                    }

                    // Retrieve sign for the rate aciton
                    string code = GameUtils.GetJsonStringSafely(infoDict, "sign", string.Empty);
                    if (!string.IsNullOrEmpty(code)) {
                        rateCode.text = code;
                    }
                },
                BGHttpRequest.RequestType.TEXT,
                false);
	}

    public void PlaceToRae() {
        // Nothing opens while GameConfigs.sRateUrl is unset or empty.
        if (!string.IsNullOrEmpty(GameConfigs.sRateUrl)) {
            Application.OpenURL(GameConfigs.sRateUrl);
        }
    }
}
