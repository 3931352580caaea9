// Stand-in for the Odnoklassniki social network plug-in's OdnoklassnikiAPI: nobody signs in.
public static class OdnoklassnikiAPI
{
	/// <summary>Asks for sign-in; nothing answers.</summary>
	public static void Authorize()
	{
	}
}
