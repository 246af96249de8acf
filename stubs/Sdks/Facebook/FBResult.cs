// Stand-in for the Facebook SDK for Unity: the answer to a request (raw text, or the error).
public class FBResult {
	public string Text { get; private set; }
	public string Error { get; private set; }

	internal FBResult(string text, string error) {
		Text = text;
		Error = error;
	}
}
