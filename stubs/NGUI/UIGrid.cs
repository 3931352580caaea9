// Stand-in for NGUI 2's UIGrid: places its active children in rows of cellWidth x cellHeight cells.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	/// Children per row (0: one row).
	public int maxPerLine;
	/// Set to reposition on the next Update.
	public bool repositionNow;

	bool mStarted;

	void Start()
	{
		mStarted = true;
		Reposition();
	}

	void Update()
	{
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	/// Child i (counting active ones, in order) goes to (column * cellWidth, -row * cellHeight), keeping its z.
	public void Reposition()
	{
		if (!mStarted)
		{
			repositionNow = true;
			return;
		}
		int column = 0;
		int row = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!child.gameObject.activeSelf) continue;
			child.localPosition = new Vector3(column * cellWidth, -row * cellHeight, child.localPosition.z);
			if (++column >= maxPerLine && maxPerLine > 0)
			{
				column = 0;
				row++;
			}
		}
	}
}
