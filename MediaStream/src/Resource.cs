/*
 * Exposes the generated Android resource designer class under the MediaStream namespace.
 */
using Android.Runtime;
namespace MediaStream
{
	public class Resource : global::_Microsoft.Android.Resource.Designer.Resource
	{
		public Resource() : base()
		{
		}
	}
}
