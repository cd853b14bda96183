/*
 * Resource class deriving from the Android designer Resource type, adding only an empty public
 * constructor.
 */
using System.CodeDom.Compiler;

namespace CaldaTra.Extended.AdMob
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "5.2.0.5")]
	public class Resource : global::_Microsoft.Android.Resource.Designer.Resource
	{
		
		public Resource()
		{
		}
	}
}
