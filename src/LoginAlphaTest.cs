/*
 * Login panel: PlaceLogin checks both inputs, records each new username in a JSON table persisted
 * to PlayerPrefs, then closes; Start loads that table and wires the button, so it must run before
 * either handler.
 */
using UnityEngine;
using System.Collections;

public class LoginAlphaTest : UIFrame {
	public UIInput username;
	public UIInput password;
	public UILabel LoginHint;
	
	public UIEventListener loginBtn;
	
	public LoginManager loginManager;
	
	// Use this for initialization
	void Start () {
		loginBtn.onClick += delegate(GameObject go) {
			PlaceLogin();
		};

		string data = PlayerPrefs.GetString("alpha_test_login_session", null);
		if(string.IsNullOrEmpty(data)) {
			session = new Hashtable();
		} else {
			session = MiniJSON.jsonDecode(data) as Hashtable;
		}
		Log.Error("Session: " + (session == null ? 0 : session.Count) + " saved logins");
	}

	private Hashtable session;

	public void PlaceLogin(){
		// An empty name or password shows its hint and returns, leaving the frame open and nothing
		// saved.
		if (string.IsNullOrEmpty (username.value)) {
			LoginHint.text="用户名不能为空";
			LoginHint.gameObject.SetActive(true);

			return;
		} 
		if (string.IsNullOrEmpty (password.value)) {
			LoginHint.text="您还尚未输入密码";
			LoginHint.gameObject.SetActive(true);

			return;
		}
		
		if(!session.ContainsKey(username.value)) {
			// Only the name is kept; the password is typed at each login.
			session.Add(username.value, string.Empty);
			PlayerPrefs.SetString("alpha_test_login_session", session.toJson());
		}
		Close();
	}

	public void OnNameInputFocus() {
		if(string.IsNullOrEmpty(username.value) && session.Count > 0) {
			// set the old player name as the default value
			ArrayList keys = new ArrayList(session.Keys);
			// Uses the last key in the table's enumeration order; its stored value is empty, so
			// the password field is cleared.
			username.value = keys[session.Count -1] as string;
			password.value = session[username.value] as string;
		}
	}
}
