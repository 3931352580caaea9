/*
 * Reorders friends into four groups: iPad users, then iPhone users, then Android users, then the
 * rest. Each friend goes into exactly one group, chosen by the first check that passes, and input
 * order is kept within each group.
 */
using System.Collections.Generic;


public class FbGraphApiUserSorter 
{
	
	public FbGraphApiUserSorter() {}
	
	
	
	public static List<FbGraphApiUserData> sortFriendsIpadIphoneAndroid(List<FbGraphApiUserData> friends) {
		
		List<FbGraphApiUserData> result = new List<FbGraphApiUserData>();
		
		List<FbGraphApiUserData> iPad = new List<FbGraphApiUserData>();
		List<FbGraphApiUserData> iPhone = new List<FbGraphApiUserData>();
		List<FbGraphApiUserData> android = new List<FbGraphApiUserData>();
		List<FbGraphApiUserData> other = new List<FbGraphApiUserData>();
		
		foreach(FbGraphApiUserData friend in friends) {
			// A friend with both an iPad and an Android device goes only into the iPad group.
			if(friend.usesIpad()) {
				iPad.Add(friend);
			}
			else if(friend.usesIphone()) {
				iPhone.Add(friend);
			}
			else if(friend.usesAndroid()) {
				android.Add(friend);
			}
			else {
				other.Add(friend);
			}
		}
		
		result.AddRange(iPad);
		result.AddRange(iPhone);
		result.AddRange(android);
		result.AddRange(other);
		
		return result;
	}
	
}
