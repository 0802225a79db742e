// Stand-in for the Unity engine's WWWForm: the fields of a web form; with no network, nothing reads them.
namespace UnityEngine
{
	public class WWWForm
	{
		public void AddField(string fieldName, string value)
		{
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
		}
	}
}
