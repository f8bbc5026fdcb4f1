using System;
using System.Collections.Generic;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Networking;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// Opens windows, and runs queued calls once no window is open, in the order they came.
    /// </summary>
    public class GUIManager
    {
        public static GUIManager Instance = new GUIManager();

        public readonly List<UIWindow> windows = new List<UIWindow>();
        readonly Queue<Action> queue = new Queue<Action>();

        public void CallInQueue(Action action, bool flag1, bool flag2, bool flag3)
        {
            queue.Enqueue(action);
            RunQueue();
        }

        public T OpenWindow<T>() where T : UIWindow, new()
        {
            var window = new GameObject(typeof(T).Name).AddComponent<T>();
            windows.Add(window);
            return window;
        }

        internal void Closed(UIWindow window)
        {
            windows.Remove(window);
            RunQueue();
        }

        void RunQueue()
        {
            while (windows.Count == 0 && queue.Count > 0)
            {
                queue.Dequeue().Invoke();
            }
        }
    }

    /// <summary>
    /// A window opened by GUIManager; open until Close, as its close button calls.
    /// </summary>
    public class UIWindow : MonoBehaviour
    {
        /// <summary>
        /// The promoted banner the window shows, if any.
        /// </summary>
        public BannerButton banner;

        public void Close()
        {
            Destroy(gameObject);
            GUIManager.Instance.Closed(this);
        }

        protected void ShowBanner(LoadedFile file)
        {
            if (file == null)
                return;
            banner = gameObject.AddComponent<BannerButton>();
            banner.init(file);
            BannerRouter.BannerRouter.SetEvent(RouterEvent.SHOWB, file.check);
        }
    }

    /// <summary>
    /// The "other games" window, showing a promoted game's banner.
    /// </summary>
    public class UISuperFriendly : UIWindow
    {
        void Awake()
        {
            ShowBanner(BannerRouter.BannerRouter.GetRandomBanner());
        }
    }

    /// <summary>
    /// The window shown on leaving, with the banner of the given checksum, else a random one.
    /// </summary>
    public class QuitWindow : UIWindow
    {
        public static void Show(bool isQuit, string checksum)
        {
            GUIManager.Instance.OpenWindow<QuitWindow>().ShowBanner(BannerRouter.BannerRouter.FindBanner(checksum));
        }
    }
}
