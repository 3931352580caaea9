/*
 * Turns a decoded friends-list response, a dictionary holding a "data" list and a "paging" object,
 * into typed objects. The constructor runs parse, which fills the friend list first and then the
 * paging links, and the getters return those stored results.
 */
using System.Collections.Generic;


public class FbGraphApiFriendsResponse
{
	
	protected List<FbGraphApiUserData> friends;
	protected FbGraphApiPaging paging;
	
	
	
	public FbGraphApiFriendsResponse(object FbGraphApiFriendsResponseObject) {
		this.parse(FbGraphApiFriendsResponseObject);
	}
	
	
	public void parse(object FbGraphApiFriendsResponseObject) {
		// A non-dictionary input becomes null here, and the indexers in both parse steps then
		// throw.
		Dictionary<string,object>FbGraphApiFriendsResponseDictionary = FbGraphApiFriendsResponseObject as Dictionary<string,object>;
		
		this.parseFriends(FbGraphApiFriendsResponseDictionary);
		this.parsePaging(FbGraphApiFriendsResponseDictionary);
	}
	
	public List<FbGraphApiUserData> getFriends() {
		return this.friends;
	}

	public FbGraphApiPaging getPaging() {
		return this.paging;
	}
	
	
	protected void parseFriends(Dictionary<string,object> rawDataDictionary) {
		this.friends = new List<FbGraphApiUserData>();
		// A missing "data" key throws KeyNotFoundException. Each list item must itself be a
		// dictionary, and an empty list leaves friends empty but not null.
		object FbGraphApiUserDataObject = rawDataDictionary["data"];
		List<object>FbGraphApiUserDataObjectList = FbGraphApiUserDataObject as List<object>;
		
		foreach(object FbGraphApiUserDataObjectItem in FbGraphApiUserDataObjectList) {
			Dictionary<string, object>FbGraphApiUserDataDictionary = FbGraphApiUserDataObjectItem as Dictionary<string, object>;
			FbGraphApiUserData FbGraphApiUserDataValue = new FbGraphApiUserData(FbGraphApiUserDataDictionary);
			this.friends.Add(FbGraphApiUserDataValue);
		}
		
	}
	
	protected void parsePaging(Dictionary<string,object> rawDataDictionary) {
		object paging = rawDataDictionary["paging"];
		Dictionary<string, object>pagingDictionary = paging as Dictionary<string, object>;
		this.paging = new FbGraphApiPaging(pagingDictionary);
	}

}
