// Stand-in for NGUI 2's UIRoot: the top of a UI, whose height in UI units is activeHeight.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int activeHeight = 640;
}
