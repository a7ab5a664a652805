/*
 * Draws one task row from a TaskBean and routes its button to the owning TaskFrame. Assigning
 * TaskData redraws the row at once, and HandleTaskAction claims the reward of a finished,
 * unclaimed task and otherwise sends the player to the task.
 */
using UnityEngine;

public class TaskItem : MonoBehaviour {
	
	private const string TASK_ICON_REFIX = "icon_tast_cat_";

	TaskFrame.TaskBean mTaskData;
	public TaskFrame.TaskBean TaskData
	{
		get{
			return mTaskData;
		}
		set{
			mTaskData = value;
			SetupItem();
		}
	}
	
	public TaskFrame taskFrame;
	public UISprite taskIcon;	//Task Title Icon.
	public UISprite bonusIcon;
	public UILabel taskTitle;		//Task Name
	public UILabel taskDesc;		//Task Description.
	public UIButton goAheadTask;		//To complete the task.
	public UILabel actionDesc;	//(to complete task.)
	public UILabel progressLabel;
	public UISprite progressSprite;
	private void SetupItem()
	{
		if (mTaskData == null)
			return;

		// Category is padded to two digits: 4 gives icon_tast_cat_04, 12 gives icon_tast_cat_12.
		taskIcon.spriteName = TASK_ICON_REFIX + mTaskData.taskCategory.ToString().PadLeft(2, '0');
		taskIcon.MakePixelPerfect ();
		bonusIcon.spriteName = TaskData.awardType == 0 ? "img_chip" : "img_star";
		taskTitle.text = mTaskData.title;
		taskDesc.text = mTaskData.description;
		progressLabel.text = mTaskData.curScore + "/" + mTaskData.targetScore;

		// Example: 3 of 5 fills 0.6; a target of 0 makes the float division yield NaN or infinity
		// rather than throw.
		progressSprite.fillAmount = (float)mTaskData.curScore/(float)mTaskData.targetScore;

		// A claimed task also loses its button collider, so the row can no longer be clicked.
		if(mTaskData.IsDone){
			if(mTaskData.HasAcceptedAward){
				BoxCollider bc = goAheadTask.GetComponent<BoxCollider>();
				if(bc != null)
					bc.enabled = false;
				actionDesc.text = Localization.Get("task_accepted");
				actionDesc.color = Color.gray;
			}else{
				actionDesc.text = Localization.Get("accept_task");
				actionDesc.color = Color.white;
			}
		}else{
			actionDesc.text = Localization.Get("go_ahead_task");
			actionDesc.color = Color.white;
		}
	}

	/// <summary>
	/// Uses the same test as the claimable count; both taskFrame and TaskData must be set before a
	/// click arrives.
	/// </summary>
	public void HandleTaskAction()
	{
		if (mTaskData.IsDone && !mTaskData.HasAcceptedAward)
			taskFrame.AcceptReward (mTaskData.taskId);
		else
			taskFrame.GoAheadTask (this);
	}
}
