/*
 * Holds the previous and next page links of a paged response, read once at construction. A link
 * whose key is absent is stored as an empty string.
 */
using System.Collections.Generic;

public class FbGraphApiPaging
{
	
	protected string previous;
	protected string next;
	
	
	public FbGraphApiPaging(Dictionary<string,object> rawData) {
		this.parse(rawData);
	}
	
	
	public string getPrevious() {
		return this.previous;
	}
	
	public string getNext() {
		return this.next;
	}
	
	
	protected void parse(Dictionary<string,object> rawData) {
		this.parsePrevious(rawData);
		this.parseNext(rawData);
	}
	
	protected void parsePrevious(Dictionary<string,object> rawData) {
		if(rawData.ContainsKey("previous")) {
			// ToString is used, so a non-string value is converted rather than dropped.
			this.previous = rawData["previous"].ToString();
			return;
		}
		this.previous = string.Empty;
	}
	
	protected void parseNext(Dictionary<string,object> rawData) {
		if(rawData.ContainsKey("next")) {
			this.next = rawData["next"].ToString();
			return;
		}
		this.next = string.Empty;
	}
}
