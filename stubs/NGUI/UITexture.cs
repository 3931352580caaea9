// Stand-in for NGUI 2's UITexture: a widget showing its mainTexture.
public class UITexture : UIWidget
{
}
