/// <summary>
/// An empty class with no fields or methods, so it holds no state or behavior.
/// </summary>
public class social_networks_manager
{
}
