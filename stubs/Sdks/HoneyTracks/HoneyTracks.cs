// Stand-in for the HoneyTracks analytics SDK: amounts of named game currencies attached to an event.
using System.Collections.Generic;

public static class HoneyTracks {
	public class GameCurrency : Dictionary<string, string> {
	}
}
