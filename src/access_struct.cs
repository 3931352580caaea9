/*
 * Serialized description of one unlockable tower grade: its tower, grade, research price, id,
 * prerequisite and whether it is open from the start. player_stats reads these fields to decide on
 * unlocks and to perform them.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

[Serializable]
public class access_struct
{

	[SerializeField]
	private game.towers_name __tower;
	public game.towers_name tower
	{
		get { return __tower; }
	}

	/// <summary>
	/// Not serialized; it is filled from the tower enum on first read and reused after that.
	/// </summary>
	private string __tower_name_as_string;
	public string tower_name_as_string
	{
		get
		{
			if (__tower_name_as_string == null)
			{
				__tower_name_as_string = __tower.ToString();
			}
			return __tower_name_as_string;
		}
	}

	[SerializeField]
	private access_needs_struct __needs;
	public access_needs_struct needs
	{
		get { return __needs; }
	}

	[SerializeField]
	private int __price;
	public int price
	{
		get { return __price; }
	}

	[SerializeField]
	private int __grade;
	public int grade
	{
		get { return __grade; }
	}

	[SerializeField]
	private int __id =-1;
	public int id
	{
		get { return __id; }
	}

	[SerializeField]
	private bool __is_availble_on_start;
	public bool is_avaible_on_start
	{
		get { return __is_availble_on_start; }
	}

}
