// Stands in for the phone's native layer: the Android/iOS code that ExternalInterface and
// PlatformTools call (device language, store product list and billing, platform sign-in SDKs,
// push registration, the update page). It records each call. The store SDK lists a few products
// and their prices, and a purchase answers unpaid; every other call answers null: the language
// query gives null and a sign-in is refused. Only a test may set other answers.
using System.Collections.Generic;

public static class PhoneNative
{
	// Each call as "command(argument)", in order.
	public static readonly List<string> Calls = new List<string>();

	// The answer to each command; a command not listed answers null.
	public static readonly Dictionary<string, string> Answers = new Dictionary<string, string> {
		{ Constants.CMDID_UCA_GET_PRODUCT.ToString(), @"[
			{""product_id"":""chips_1"",""product_name"":""60,000 Chips"",""product_icon"":""111"",""price"":""0.99"",""golds"":60000,""category"":0,""description"":""60,000 chips""},
			{""product_id"":""chips_2"",""product_name"":""350,000 Chips"",""product_icon"":""211"",""price"":""4.99"",""golds"":350000,""category"":0,""description"":""350,000 chips, +15%""},
			{""product_id"":""stars_1"",""product_name"":""10 Star Money"",""product_icon"":""111"",""price"":""0.99"",""category"":1},
			{""product_id"":""speakers_1"",""product_name"":""5 Speakers"",""product_icon"":""111"",""price"":""0.99"",""category"":3}]" },
		{ Constants.CMDID_UCA_PAY.ToString(), "{\"status\":0}" },
		// The app store's prices of the same products (LoginManager.loadAppPayInfoList).
		{ "6", @"[
			{""ProductIdentifier"":""chips_1"",""ProductID"":""1"",""PriceSymbol"":""$"",""Price"":""0.99""},
			{""ProductIdentifier"":""chips_2"",""ProductID"":""2"",""PriceSymbol"":""$"",""Price"":""4.99""},
			{""ProductIdentifier"":""stars_1"",""ProductID"":""3"",""PriceSymbol"":""$"",""Price"":""0.99""},
			{""ProductIdentifier"":""speakers_1"",""ProductID"":""4"",""PriceSymbol"":""$"",""Price"":""0.99""}]" },
	};

	public static string Call(string command, string argument)
	{
		lock (Calls) {
			Calls.Add(command + "(" + argument + ")");
		}
		string answer;
		Answers.TryGetValue(command, out answer);
		return answer;
	}
}
