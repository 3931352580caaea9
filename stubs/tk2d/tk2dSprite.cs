// Stand-in for 2D Toolkit 1's tk2dSprite (a static sprite).
public class tk2dSprite : tk2dBaseSprite
{
}
