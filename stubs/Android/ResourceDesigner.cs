// Stand-in for the resource designer classes that the Android build generates.
namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant { }
    public class Resource : ResourceConstant { }
}
