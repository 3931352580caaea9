// Stand-in for the Facebook Unity SDK's FBResult (a call's answer text or error).
public class FBResult
{
	public FBResult(string text, string error = null)
	{
		Text = text;
		Error = error;
	}

	/// <summary>Null when the call succeeded.</summary>
	public string Error { get; private set; }
	public string Text { get; private set; }
}
