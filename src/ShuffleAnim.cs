using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The card pile in the middle of the table: built and shuffled before a deal, popped one card at a
/// time by the dealer, and collapsed when the deal is done.
/// </summary>
public class ShuffleAnim : MonoBehaviour
{
	private const int CARDS_NUM = 15;			//5个座位，每人3张
	private const float SPREAD_WIDTH = 120f;	//洗牌时牌向两边散开的距离

	public UISprite cardStub;					//牌背模板，隐藏
	public float shuffleTime = 1.0f;

	private List<UISprite> _cards = new List<UISprite>();

	void Awake()
	{
		cardStub.gameObject.SetActive(false);
	}

	public void StartShuffle(VoidDelegate onFinished)
	{
		Collapsing();
		for (int i = 0; i < CARDS_NUM; i++)
		{
			GameObject card = GameObject.Instantiate(cardStub.gameObject) as GameObject;
			GameUtils.InitTransform(card.transform, cardStub.transform.parent, 0, 0);
			card.SetActive(true);
			_cards.Add(card.GetComponent<UISprite>());
		}
		// The cards fan out to both sides and gather again, twice.
		TweenFunc.Begin(gameObject, shuffleTime, (float factor, bool isFinished) => {
			float spread = Mathf.Abs(Mathf.Sin(factor * 2 * Mathf.PI)) * SPREAD_WIDTH;
			for (int i = 0; i < _cards.Count; i++)
			{
				float side = i % 2 == 0 ? 1 : -1;
				_cards[i].transform.localPosition = new Vector3(side * spread * (i + 1) / CARDS_NUM, i, 0);
			}
			if (isFinished && onFinished != null) onFinished();
		});
	}

	/// <summary>
	/// Takes the top card off the pile; the caller owns it from then on.
	/// </summary>
	public UISprite PopCards()
	{
		UISprite card = _cards[_cards.Count - 1];
		_cards.RemoveAt(_cards.Count - 1);
		return card;
	}

	public void Collapsing()
	{
		foreach (UISprite card in _cards)
		{
			Destroy(card.gameObject);
		}
		_cards.Clear();
	}
}
