using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Config;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a new phone, its own copy of the promotion list and saved state, and launches the
/// game through the start's Host; all tests share one promotion server stand-in.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected static readonly PromotionServer server = StartServer();
    static readonly (FieldInfo, object)[] firstValues = typeof(BannerRouter)
        .GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral).Select(f => (f, f.GetValue(null))).ToArray();
    protected readonly string promo = Directory.CreateTempSubdirectory().FullName;
    protected readonly StringWriter log = new StringWriter();
    protected Host host;

    static PromotionServer StartServer()
    {
        var started = new PromotionServer(null, code => ((RouterEvent)code).ToString());
        BannerRouterConfig.serverURL = started.url;
        return started;
    }

    protected GameTest()
    {
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "promo")))
            File.Copy(file, Path.Combine(promo, Path.GetFileName(file)));
        server.folder = promo;
        lock (server.events) { server.events.Clear(); server.posts.Clear(); }
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        NativeTools.installed.Clear();
        SocialManager.id = string.Empty;
        GameCamera.restrictions = GameCamera.Restrictions.None;
        Console.SetOut(log);
    }

    /// <summary>
    /// Quits the running game, if any, and launches it as a new process would: the router's static
    /// state starts anew, only the saved state and the phone remain.
    /// </summary>
    protected void Launch(int level = 5)
    {
        Engine.Quit();
        foreach (var (field, value) in firstValues)
            field.SetValue(null, value is IDictionary ? Activator.CreateInstance(field.FieldType) : value);
        Player.OnLoaded = null;
        Player.OnLevelUp = null;
        GUIManager.Instance = new GUIManager();
        host = new Host(level);
    }

    protected string View => host.View();

    protected void Do(params string[] commands)
    {
        foreach (var command in commands) host.Command(command);
    }

    protected bool Until(Func<bool> done, float seconds)
    {
        for (var end = Time.time + seconds; !done() && Time.time < end;) Engine.Frame();
        return done();
    }

    protected bool IconShown() => !View.StartsWith("icon: none");

    protected bool Sent(RouterEvent code, string value = null)
    {
        lock (server.events) return server.events.Any(e => e.code == (int)code && (value == null || e.value == value));
    }

    protected void WriteList(params string[] rows) => File.WriteAllLines(Path.Combine(promo, "list.txt"), rows);

    public void Dispose() => Engine.Quit();
}
