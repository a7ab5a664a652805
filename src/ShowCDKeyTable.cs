/*
 * On wake, shows the CD key tab and its content and enables the selector when the player's
 * Show_CDKey flag is 1; any other value hides them and shows the gift bag.
 */
using UnityEngine;

public class ShowCDKeyTable : MonoBehaviour
{
    public GameObject Tab2;
    public GameObject CDkey;
    public SelectorWidget selWid;
    public GameObject GiftBag;
	// Use this for initialization
	void Awake()
	{
	    ShowCDKey(); 
	}
	
    void ShowCDKey()
    {
        if (PlayerManager.PlayerInfo.Show_CDKey == 1)
        {
            Tab2.SetActive(true);
            CDkey.SetActive(true);
            selWid.enabled = true;
            GiftBag.SetActive(false);
        }
        else 
        {
            Tab2.SetActive(false);
            CDkey.SetActive(false);
            selWid.enabled = false;
            GiftBag.SetActive(true);
        }
    }
}
