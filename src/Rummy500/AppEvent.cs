using System.Collections.Generic;

namespace Rummy500
{
	/// <summary>
	/// An event queued by StorageManager for upload; ToDictionary gives what is uploaded.
	/// </summary>
	public class AppEvent
	{
		public string type;

		public virtual Dictionary<string, object> ToDictionary()
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			result["type"] = this.type;
			return result;
		}
	}
}
