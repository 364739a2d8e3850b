/*
 * A static shortcut that passes a string to JSONNode.Parse.
 */
namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			return JSONNode.Parse(aJSON);
		}
	}
}
