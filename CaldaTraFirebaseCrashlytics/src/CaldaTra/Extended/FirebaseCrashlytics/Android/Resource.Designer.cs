#pragma warning disable 1591

namespace CaldaTra.Extended.FirebaseCrashlytics.Android
{
	using global::System;

	/// <summary>
	/// Aapt-generated resource designer which exposes resources to your project.
	/// Changes to this file will be lost when the project is rebuilt.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource: global::_Microsoft.Android.Resource.Designer.Resource 
	{
	}
}
#pragma warning restore 1591
