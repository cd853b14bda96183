// Stand-in for the resource designer base class _Microsoft.Android.Resource.Designer.Resource that
// the Android build generates; the project's Resource classes derive from it. No resource ids are used.
namespace _Microsoft.Android.Resource.Designer
{
    public class Resource
    {
        public Resource()
        {
        }
    }
}
