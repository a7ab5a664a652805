using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The cards of the last round: recorded when a round ends, shown row by row (name, cards, winner
/// mark) on Show, closed when tapped. Cards never shown stay face down.
/// </summary>
public class PokerRecorder : MonoBehaviour
{
	public UILabel[] names;
	public CardsWidget[] cards;
	public GameObject[] winMarks;

	private Dictionary<Player, string[]> _record = new Dictionary<Player, string[]>();
	private Player _winner;

	public void RecordPokerData(Dictionary<Player, string[]> pokers, Player winner)
	{
		_record = new Dictionary<Player, string[]>(pokers);
		_winner = winner;
	}

	public void Show()
	{
		gameObject.SetActive(true);
		int row = 0;
		foreach (KeyValuePair<Player, string[]> record in _record)
		{
			if (row >= names.Length) break;
			names[row].text = record.Key.nickname;
			cards[row].Reset();
			for (int i = 0; i < 3; i++) cards[row].ShowNormalCards(i);
			if (record.Value != null) cards[row].ShowCards(record.Value);
			winMarks[row].SetActive(record.Key == _winner);
			row++;
		}
		for (; row < names.Length; row++)
		{
			names[row].text = string.Empty;
			cards[row].Reset();
			winMarks[row].SetActive(false);
		}
	}

	void OnClick()
	{
		gameObject.SetActive(false);
	}
}
