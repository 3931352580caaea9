// Stand-in for Unity 4 Standard Assets' BlurEffect (a camera image effect; nothing is drawn here).
using UnityEngine;

public class BlurEffect : MonoBehaviour
{
	public float blurSpread = 0.6f;
	public int iterations = 3;
}
