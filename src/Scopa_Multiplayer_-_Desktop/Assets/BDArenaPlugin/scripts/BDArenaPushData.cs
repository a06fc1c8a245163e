/*
 * Builds a push notification payload and serializes it with MiniJSON into the JSON string that the
 * push wrappers send.
 */
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 0219

public class BDArenaPushData
{	
	public BDArenaPushData(){
		// badge starts at -2 and GetJson always writes it, so an untouched instance sends -2
		// rather than omitting the key.
		badge = -2;
	}
		
	public string body{ get; set; }
	public bool contentAvailable{ get; set; }
	public int badge{ get; set; }
	public string actionLocKey{ get; set; }
	public string locKey{ get; set; }
	public List<string> locArgs{ get; set; }
	public string launchImage{ get; set; }
	public string sound;
	public IDictionary customParams;

	public string GetJson()
	{
		Dictionary<string, System.Object> results = new Dictionary<string, System.Object>();
		results.Add ("body", body);
		results.Add ("badge", badge);
		if(sound!=null)
			results.Add ("sound", sound);
		// contentAvailable is written only when true; false is expressed by leaving the key out.
		if(contentAvailable)
			results.Add ("content_available", contentAvailable);
		if(actionLocKey!=null)
			results.Add ("action_loc_key", actionLocKey);
		if(locKey!=null)
			results.Add ("loc_key", locKey);
		if(locArgs!=null)
			results.Add ("loc_args", locArgs);
		if(launchImage!=null)
			results.Add ("launch_image", launchImage);
		if(customParams!=null)
			results.Add ("custom_params", customParams);
		// Example: with body set to Hi and nothing else changed, the result is an object holding
		// only body Hi and badge -2.
		string json = MiniJSON.Json.Serialize (results);
		return json;
	}
}
