using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// What the login tells the server about this device, taken from the machine the game runs on.
/// </summary>
public class BGTools {
	/// <summary>
	/// The push token of this install: made once and kept in PlayerPrefs.
	/// </summary>
	public static string GetToken() {
		string token = PlayerPrefs.GetString("device_token", string.Empty);
		if (string.IsNullOrEmpty(token)) {
			token = Guid.NewGuid().ToString("N");
			PlayerPrefs.SetString("device_token", token);
		}
		return token;
	}

	public static string GetDeviceID() {
		byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
		return GameUtils.BytesToHexString(hash);
	}

	public static string GetDeviceModel() {
		return Environment.OSVersion.ToString();
	}

	public static string GetDeviceName() {
		return Environment.MachineName;
	}
}
