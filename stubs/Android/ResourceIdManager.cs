// Stand-in for Android's runtime (Mono.Android), which needs the Android SDK: the call that
// Resource.designer.cs makes. The headless head has no Android resources, so there are no ids to
// update.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
