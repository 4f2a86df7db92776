/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace Framework
{
	public class BasicTools
	{
		public BasicTools()
		{
		}
	}
}
