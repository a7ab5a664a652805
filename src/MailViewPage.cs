/*
 * Shows one mail by copying the displayed avatar, name, title, date, time and content from a
 * MailItem row. The chip label and accept button show when glods > 0, and reply is hidden when
 * senderId is "0". Deleting a mail that still holds chips first collects them through
 * AC_ACCEPT_GOLD. The deletion then happens only after the success dialog is confirmed, with
 * isDeleteMail carrying that intent across the request. Going back and replying are handed to
 * MailController.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Mail view page.
/// 1).单个邮件界面
/// </summary>
public class MailViewPage : MonoBehaviour {
	private MailItem _mailItem;

	public MailController mailController; 

	public UITexture senderAvatar;		// Sender Avatar, for local user, will display their own image
	public UILabel senderName;
	public UILabel mailTitle;
	public UILabel senderDate;
	public UILabel senderTime;
	public UILabel mailContent;
	public UILabel mailGolds;
	public GameObject acceptBtn;
	public GameObject replyBtn;
	/// <summary>
	/// Set by DeleteMail. It is reset when a new mail is assigned and when collecting fails.
	/// </summary>
	private bool isDeleteMail = false;
	
	public MailItem MailItem {
		get {
			return _mailItem;
		}
		set {
			_mailItem = value;
			isDeleteMail = false;
			if(_mailItem != null) {
				senderAvatar.mainTexture = _mailItem.senderAvatar.mainTexture;
				senderName.text = _mailItem.senderName.text;
				mailTitle.text = _mailItem.mailTitle.text;
				senderDate.text = _mailItem.senderDate.text;
				senderTime.text = _mailItem.senderTime.text;
				mailContent.text = _mailItem.MailInfo.mailContent;
				// For glods = 500, the label reads the localized format with "500", and the label
				// and accept button show. For 0 both hide, leaving the old label text hidden.
				long glods = _mailItem.MailInfo.glods;
				if(glods > 0) {
					mailGolds.text = string.Format(Localization.Get("email_attachment_golds"), glods.ToString());
				}
				mailGolds.gameObject.SetActive(glods > 0);
				acceptBtn.SetActive(glods > 0);
				// Mails whose senderId is "0" get no reply button.
				if("0".Equals(_mailItem.MailInfo.senderId)) {
					replyBtn.SetActive(false);
				}else {
					replyBtn.SetActive(true);
				}
			}
			
		}
	}
	
	//返回邮件列表界面
	public void BackToMailLIst() {
		mailController.ViewMailList();
	}

	//删除一封邮件
	public void DeleteMail() {
		// An active accept button means chips remain. They are collected first and the deletion is
		// left to the success dialog.
		isDeleteMail = true;
		if(acceptBtn.activeSelf == true) {
			AcceptGolds();
		}else {
			mailController.DeleteMail(_mailItem);
			mailController.ViewMailList();
		}
	}

	public void AcceptGolds() {
		string url = MailController.GetActionUrl(MailController.EmailAction.AC_ACCEPT_GOLD, "pid=" + _mailItem.MailInfo.mailId);
		GameUtils.ExecQuery(url, new HttpRequestCallBack(delegate(object data) {
			// No reply collects nothing, and a later collect does not delete the mail.
			if(data == null) { isDeleteMail = false; return; }
			Log.Debug("On Get Gold From Email:" + data.ToString());
			Hashtable ret = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
			// status 0 means success. Among failures, 1 picks one message and any other value
			// picks a second.
			int status = GameUtils.GetJsonIntSafely(ret, "status", 0);
			if(status == 0) {
				if(ret.Contains("usergolds")) {
					PlayerManager.PlayerInfo.Golds = GameUtils.GetJsonLongSafely(ret, "usergolds", 0);
				}
				// The row keeps no chips now: no attachment icon, and the list may delete it.
				_mailItem.MailInfo.glods = 0;
				_mailItem.attachmentIcon.gameObject.SetActive(false);
				AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform).SetContent(Localization.Get("email_accept_gold")).SetPositiveButton(true, delegate(GameObject go) {
					mailGolds.gameObject.SetActive(false);
					acceptBtn.SetActive(false);
					if(isDeleteMail){
						mailController.DeleteMail(_mailItem);
						mailController.ViewMailList();
						isDeleteMail = false;
					}
				}).SetNegativeButton(false,null).Show();
				// Asks PlayerManager to refresh the user info after the chips are credited.
				PlayerManager.AsyncUserInfoIfNeed(null);
			}else {
				Log.Error("Get Golds from Email Failed(" + status + ")");
				isDeleteMail = false;
				AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform).SetContent(
					Localization.Get(status == 1 ? "email_accept_failed1" : "email_accept_failed2"))
					.SetNegativeButton(false,null).SetPositiveButton(true,null).Show();
			}
		}), BGHttpRequest.RequestType.TEXT, false);
	}
	
	//邮件回复
	//也是跳转到发邮件的界面。自动转发邮件的发送者地址
	public void Replay() {
		// Hands the mail id to MailController.ReplyMail, which leads to the send page.
		mailController.ReplyMail(_mailItem.MailInfo.mailId);
	}
}
