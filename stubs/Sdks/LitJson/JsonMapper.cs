// Stand-in for LitJson: reads JSON into an object's public fields and properties, handed on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace LitJson
{
	public static class JsonMapper {
		public static T ToObject<T>(string json) {
			return JsonConvert.DeserializeObject<T>(json);
		}
	}
}
