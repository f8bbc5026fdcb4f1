// The start: does the host's part (the game around the router: its scene, its player, the engine,
// the phone) and takes their inputs as commands from standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Config;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.EventSystems;

public class Host
{
    public const int InstallRewardRubies = 10;
    public readonly Player player;
    public readonly BannerRouterButton button;
    readonly GameObject icon;

    /// <summary>
    /// Launches the game: the player, the scene, a first frame (Start), then the player loads.
    /// The button comes first: a router made before it would save its empty state on the button's
    /// first look for an icon, before its own Start restored the saved one.
    /// </summary>
    public Host(int level)
    {
        player = new Player(level);
        var buttonObject = new GameObject("promo icon");
        icon = new GameObject("icon");
        icon.transform.parent = buttonObject.transform;
        button = buttonObject.AddComponent<BannerRouterButton>();
        new GameObject("router").AddComponent<BannerRouter>().InstallRewardRubies = InstallRewardRubies;
        Engine.Frame();
        player.Load();
    }

    public void Command(string line)
    {
        var words = line.Trim().Split(' ', 2);
        var arg = words.Length > 1 ? words[1] : string.Empty;
        var window = GUIManager.Instance.windows.LastOrDefault();
        switch (words[0])
        {
            case "wait": Wait(float.Parse(arg, CultureInfo.InvariantCulture)); break;
            case "click": (arg == "icon" ? button : window?.banner)?.OnPointerClick(new PointerEventData()); break;
            case "install": NativeTools.installed.Add(arg); break;
            case "uninstall": NativeTools.installed.Remove(arg); break;
            case "focus": Engine.Send("OnApplicationFocus", true); break;
            case "pause": Engine.Send("OnApplicationPause", true); Engine.Send("OnApplicationPause", false); break;
            case "levelup": player.LevelUp(); break;
            case "signin": SocialManager.id = arg; break;
            case "collect": (window as UIDialog)?.buttons[0].OnPointerClick(new PointerEventData()); break;
            case "close": window?.Close(); break;
            case "settings": BannerRouter.SendRemoteConfigSettings(arg.Split(' ')[0], arg.Substring(arg.IndexOf(' ') + 1).Replace("\\n", "\n")); break;
            case "quit": Engine.Quit(); break;
            default: Console.WriteLine("commands: wait N, click icon, click banner, install BUNDLE, uninstall BUNDLE, focus, pause, levelup, signin ID, collect, close, settings GROUP TEXT, quit"); break;
        }
    }

    /// <summary>
    /// Runs the frames of that many seconds, telling when the icon appears, turns or hides.
    /// </summary>
    void Wait(float seconds)
    {
        for (var end = Time.time + seconds; Time.time < end;)
        {
            var before = IconView;
            Engine.Frame();
            if (IconView != before)
                Console.WriteLine($"{Time.time:0.0} s: {IconView}");
        }
    }

    string IconView => "icon: " + (icon.activeInHierarchy ? button.picture.texture.name : "none");

    /// <summary>
    /// What the player sees: the icon's game, the open windows with their banner's game or text, the gems.
    /// </summary>
    public string View()
    {
        var view = IconView;
        foreach (var window in GUIManager.Instance.windows)
        {
            view += "\nwindow: " + window.GetType().Name + (window.banner != null ? " showing " + window.banner.picture.texture.name : "");
            if (window is UIDialog dialog)
                view += $" \"{dialog.title} {dialog.text.Replace('\n', ' ')}\" gives " + string.Join(", ", dialog.items.Select(i => i.count + " " + i.id));
        }
        return view + "\ngems: " + player.Items.Gems.count;
    }

    static void Main(string[] args)
    {
        var folder = args.FirstOrDefault(a => !int.TryParse(a, out _)) ?? Path.Combine(AppContext.BaseDirectory, "promo");
        var level = int.Parse(args.FirstOrDefault(a => int.TryParse(a, out _)) ?? "5");
        Application.persistentDataPath = Path.GetFullPath("state");
        BannerRouterConfig.serverURL = new PromotionServer(Path.GetFullPath(folder), code => ((RouterEvent)code).ToString()).url;
        var host = new Host(level);
        Console.WriteLine(host.View());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            host.Command(line);
            Console.WriteLine(host.View());
        }
        host.Command("quit");
    }
}
