/// <summary>
/// The small spinning wait sign of the frames (Res PROGRESS_WHIRLY); its view turns the sign.
/// </summary>
public class WhirlyProgress : ProgressDialog {
	public void Dismiss() {
		Dismiss(false);
	}
}
