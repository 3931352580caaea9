// Stand-in for Prime31's GoogleSkuInfo (a Google Play product's store details).
public class GoogleSkuInfo
{
	public string description;
	public string price;
	public long priceAmountMicros;
	public string priceCurrencyCode;
	public string productId;
	public string title;
	public string type;
}
