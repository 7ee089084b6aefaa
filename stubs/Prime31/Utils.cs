// Stands in for Prime31's Utils and its extensions on decoded replies.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Prime31
{
	public static class Utils
	{
		public static void logObject(object obj)
		{
			Debug.Log(JsonSerializer.Serialize(obj));
		}
		
		public static Dictionary<string, object> toDictionary(this Dictionary<string, object> reply)
		{
			return new Dictionary<string, object>(reply);
		}
	}
}
