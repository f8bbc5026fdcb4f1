// Stand-in for the sign-in service: the signed-in id, empty until the start's signin command or a test sets it.
namespace Mimenia.SDK.SocialPlatforms
{
    public static class SocialManager
    {
        public static string id = string.Empty;
    }
}
