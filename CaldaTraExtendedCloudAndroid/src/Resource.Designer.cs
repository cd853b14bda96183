namespace CaldaTra.Extended.Cloud.Android
{
	public class Resource : global::_Microsoft.Android.Resource.Designer.Resource
	{
	}
}
