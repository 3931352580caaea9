// Stand-in for the Facebook Unity SDK's Facebook namespace types (HttpMethod and the callback delegates).
namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		POST
	}

	public delegate void FacebookDelegate(FBResult result);

	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);
}
