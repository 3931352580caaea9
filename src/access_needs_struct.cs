/*
 * Holds the tower and grade that an access requires, plus a mission id. The explicit cast turns it
 * into the access that main.instance registers under the tower name followed by the grade.
 */
using UnityEngine;
using System;

[Serializable]
public class access_needs_struct
{
	[SerializeField]
	private game.towers_name __tower;
	public game.towers_name tower
	{
		get { return __tower; }
	}

	[SerializeField]
	private int __grade;
	public int completed_mission_id
	{
		get { return __completed_missions_id; }
	}

	[SerializeField]
	private int __completed_missions_id;
	public int grade
	{
		get { return __grade; }
	}

	public static explicit operator access_struct(access_needs_struct target)
	{
		return main.instance.get_access(target.tower.ToString() + target.grade);
	}

}
