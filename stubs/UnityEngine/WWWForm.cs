// Stand-in for the Unity engine's WWWForm: the fields of a web form, kept in memory.
using System.Collections.Generic;

namespace UnityEngine
{
	public class WWWForm
	{
		public readonly Dictionary<string, object> fields = new Dictionary<string, object>();

		public void AddField(string fieldName, string value)
		{
			fields[fieldName] = value;
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
			fields[fieldName] = contents;
		}
	}
}
