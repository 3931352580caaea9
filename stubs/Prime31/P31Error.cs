// Stand-in for Prime31's Prime31.P31Error (an error handed to a plug-in's failure callback).
namespace Prime31
{
	public class P31Error
	{
	}
}
