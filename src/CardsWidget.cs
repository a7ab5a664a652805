using UnityEngine;
using System;

/// <summary>
/// The three cards of a seat. A card id is two characters: the suit (0-3), then the rank as one hex
/// digit (2-E, E is the ace); its face is the sprite "card_" + id.
/// </summary>
public class CardsWidget : MonoBehaviour
{
	private const string CARD_BACK = "card_back";
	private const string CARD_FACE_PREFIX = "card_";
	private const float FLIP_TIME = 0.3f;

	//牌型
	public enum PokerTypes
	{
		None = 0,
		HighCard,		//散牌
		Pair,			//对子
		Straight,		//顺子
		Flush,			//金花
		StraightFlush,	//顺金
		Three			//豹子
	}

	public enum CardsCategory
	{
		CAT_USER,		//自己的牌，看牌时翻开
		CAT_ENEMY		//其他玩家的牌，比牌或结束时才翻开
	}

	[System.Serializable]
	public class CardsGroup
	{
		public UISprite[] cardsArray;
	}

	public CardsCategory category;
	public CardsGroup normalCards;

	private string[] _cardsIds;
	private PokerTypes _pokerType = PokerTypes.None;

	public string[] CardsIds
	{
		get { return _cardsIds; }
	}

	public PokerTypes PokerType
	{
		get { return _pokerType; }
	}

	/// <summary>
	/// Shows the dealt card at index, face down.
	/// </summary>
	public void ShowNormalCards(int index)
	{
		UISprite card = normalCards.cardsArray[index];
		card.spriteName = CARD_BACK;
		card.gameObject.SetActive(true);
	}

	/// <summary>
	/// Looks at the cards: the faces are kept, and only the local user's cards turn over.
	/// </summary>
	public void CheckCards(string[] cards)
	{
		if (cards == null) return;
		SetCards(cards);
		if (category == CardsCategory.CAT_USER) FlipCards();
	}

	public void ShowCards(string[] cards)
	{
		SetCards(cards);
		FlipCards();
	}

	public void FoldCards()
	{
		foreach (UISprite card in normalCards.cardsArray)
		{
			card.color = Color.gray;
		}
	}

	public void Reset()
	{
		_cardsIds = null;
		_pokerType = PokerTypes.None;
		foreach (UISprite card in normalCards.cardsArray)
		{
			card.spriteName = CARD_BACK;
			card.color = Color.white;
			card.transform.localScale = Vector3.one;
			card.gameObject.SetActive(false);
		}
	}

	private void SetCards(string[] cards)
	{
		_cardsIds = cards;
		_pokerType = GetPokerType(cards);
	}

	private void FlipCards()
	{
		for (int i = 0; i < normalCards.cardsArray.Length; i++)
		{
			UISprite card = normalCards.cardsArray[i];
			string face = CARD_FACE_PREFIX + _cardsIds[i];
			card.gameObject.SetActive(true);
			// The card narrows to nothing, takes its face at the half, and widens again.
			TweenFunc.Begin(card.gameObject, FLIP_TIME, (float factor, bool isFinished) => {
				if (factor >= 0.5f) card.spriteName = face;
				card.transform.localScale = new Vector3(Mathf.Abs(1 - 2 * factor), 1, 1);
			});
		}
	}

	private static PokerTypes GetPokerType(string[] cards)
	{
		int[] ranks = new int[3];
		bool flush = true;
		for (int i = 0; i < 3; i++)
		{
			ranks[i] = Convert.ToInt32(cards[i].Substring(1, 1), 16);
			flush &= cards[i][0] == cards[0][0];
		}
		Array.Sort(ranks);
		bool straight = ranks[1] - ranks[0] == 1 && ranks[2] - ranks[1] == 1;
		if (ranks[0] == ranks[2]) return PokerTypes.Three;
		if (straight && flush) return PokerTypes.StraightFlush;
		if (flush) return PokerTypes.Flush;
		if (straight) return PokerTypes.Straight;
		if (ranks[0] == ranks[1] || ranks[1] == ranks[2]) return PokerTypes.Pair;
		return PokerTypes.HighCard;
	}
}
