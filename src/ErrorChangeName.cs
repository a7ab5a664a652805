/*
 * A message dialog with a confirm button and an optional cancel button. Confirming closes the
 * frame before invoking mRunSureBtn, which Awake sets to an empty handler.
 */
using UnityEngine;

public class ErrorChangeName : UIFrame {


	public GameObject SureBtn;
	public GameObject CancleBtn;
	public delegate void RunSureBtn();
	public UILabel label;
	public RunSureBtn mRunSureBtn;

	void Awake(){
		mRunSureBtn = new RunSureBtn(AddFunction);
	}
	
	void Destroy(){
		mRunSureBtn -= AddFunction;
	}
	//修改昵称确定和取消按钮
	public void showSureOrcancleBtn(bool OnlyShowSureBtn = true ){

		if(OnlyShowSureBtn){
			SureBtn.SetActive(true);
			CancleBtn.SetActive(false);
			// With the confirm button alone it sits centred at y = -50. With both buttons, they
			// are mirrored at x = ±142.
			SureBtn.transform.localPosition = new Vector3(0,-50,0);
		}else{
			SureBtn.SetActive(true);
			CancleBtn.SetActive(true);
			SureBtn.transform.localPosition = new Vector3(142,-75,0);
			CancleBtn.transform.localPosition = new Vector3(-142,-75,0);
		}
	}

	//确定是运行函数
	public void Running(){
		Close();
		mRunSureBtn();
	}

	//添加函数
	private void AddFunction(){

	}
}
