// Stand-in for Prime31's GooglePurchase (a bought Google Play item).
public class GooglePurchase
{
	public string packageName;
	public string productId;
	public string purchaseToken;
}
