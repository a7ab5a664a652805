/*
 * One agent row in the list. Setting PlayerInfo fills the nickname, a gender icon and the avatar,
 * and a click passes the row to AgentInfoFrame.intance.
 */
using UnityEngine;

public class AgentItem : MonoBehaviour {

	public UILabel nickname;
	public UISprite sex;
	public	UITexture AgentAvatar;
	private Player _playerInfo;

	/// <summary>
	/// -1 until CloneAgentItem sets it to the row's index in the detail list.
	/// </summary>
	public int AgentItemID = -1;
	public Player PlayerInfo
	{
		get
		{
			return _playerInfo;
		}
		set
		{
			_playerInfo= value;
			if(_playerInfo != null)
			{
				this.nickname.text =  _playerInfo.nickname;
				// Only "m" counts as male. Any other value shows the female icon.
				bool isMale = _playerInfo.Sex.Equals("m");
				sex.spriteName = isMale ? "img_male" : "img_female";
				
				// With no cached avatar, the texture is fetched by username and stored on the
				// Player, so a later assignment of the same Player skips the fetch.
				if (null == _playerInfo.cachedAvatar)
				{
					GameUtils.GetAvatarByName(_playerInfo.Username,
					                          delegate(Texture data) {
						AgentAvatar.mainTexture = data;
						_playerInfo.cachedAvatar = data;
						
					});
				}
				else
				{
					AgentAvatar.mainTexture = _playerInfo.cachedAvatar;
				}

			}
		}
	}
	
	
	
	public void OnClick()
	{
		AgentInfoFrame.intance.SelectAgentItems (this);
	}
}
