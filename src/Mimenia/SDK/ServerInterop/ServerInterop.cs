namespace Mimenia.SDK.ServerInterop
{
    // BannerRouterButton.cs imports this namespace and uses nothing from it; a namespace exists
    // only while a type is declared in it.
    static class ServerInterop { }
}
