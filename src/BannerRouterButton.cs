/*
 * Shows a rotating promotional icon taken from BannerRouter once the current player reaches
 * showLevel. A WaitAndReset coroutine keeps the children hidden for a delay, loads the chosen
 * icon's texture, shows the children and reports a SHOWI event. After rotationPeriod it asks
 * UpdateIcon for a different icon, which starts the next cycle. BannerRouter.Updated, player load
 * and level-up, enabling, regaining focus and pausing all restart the cycle through
 * UpdateIcon(true).
 */
using System.Collections;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Networking;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using Mimenia.SDK.ServerInterop;
using Mimenia.SDK;

public class BannerRouterButton : BannerButton
{
    #region MEMBERS
    /// <summary>
    /// Seconds an icon stays visible before the next one is picked.
    /// </summary>
    [SerializeField]
    protected int rotationPeriod = 8;
    /// <summary>
    /// Seconds the children stay hidden before an icon is shown; with no icon available the wait is
    /// five times longer, e.g. 30 becomes 150.
    /// </summary>
    [SerializeField]
    protected int delayPeriod = 30;
    /// <summary>
    /// Minimum player level at which any icon is picked or refreshed.
    /// </summary>
    [SerializeField]
    protected int showLevel = 5;
    #endregion

    /// <summary>
    /// True if at least one direct child is active in the hierarchy.
    /// </summary>
    bool isShown
    {
        get
        {
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeInHierarchy)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Children start hidden so nothing is visible until a texture has loaded; the three
    /// subscriptions are removed again in OnDestroy.
    /// </summary>
    void Awake()
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
        BannerRouter.Updated += UpdateIcon;
        Player.OnLoaded += OnPlayerUpdate;
        Player.OnLevelUp += OnPlayerUpdate;
    }

    void OnDestroy()
    {
        BannerRouter.Updated -= UpdateIcon;
        Player.OnLoaded -= OnPlayerUpdate;
        Player.OnLevelUp -= OnPlayerUpdate;
    }

    void OnEnable()
    {
        UpdateIcon(true);
    }

    void OnDisable()
    {
        // Ends any pending WaitAndReset cycle before hiding the children, so the held icon is not
        // shown while disabled.
        StopAllCoroutines();
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            UpdateIcon(true);
        }
    }
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            UpdateIcon(true);
        }
    }
    /// <summary>
    /// Adapter that lets the two-argument player events share the one-argument handler; isNew is
    /// ignored.
    /// </summary>
    void OnPlayerUpdate(Player _player, bool isNew)
    {
        OnPlayerUpdate(_player);
    }

    void OnPlayerUpdate(Player _player)
    {
        // Refreshes only when the level qualifies and some network is reachable.
        if (_player.level >= showLevel && Application.internetReachability != NetworkReachability.NotReachable)
        {
            UpdateIcon(true);
        }
    }

    /// <summary>
    /// Picks a new icon only when none is held or hasNew is true, passing the current checksum so
    /// BannerRouter avoids repeating it when others exist. StartCoroutine is guarded because Unity
    /// cannot start coroutines on an inactive object.
    /// </summary>
    void UpdateIcon(bool hasNew = false)
    {
        if (Player.Current.level >= showLevel)
        {
            if (myFile == null || hasNew)
            {
                StopAllCoroutines();
                myFile = BannerRouter.GetRandomIcon(myFile == null ? string.Empty : myFile.check);
                if (gameObject.activeInHierarchy)
                    StartCoroutine(WaitAndReset(myFile != null ? delayPeriod : delayPeriod * 5));
            }
        }
    }

    IEnumerator WaitAndReset(float delay)
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
        yield return new WaitForSeconds(delay);
        // Polls once a second until the network is reachable again before loading.
        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return new WaitForSeconds(1.0f);
        }
        if (myFile != null)
        {
            // The texture task is polled once per frame so the coroutine never blocks the main
            // thread.
            var loader = myFile.GetTextureAsync();
            while (!loader.IsCompleted)
            {
                yield return null;
            }
            // An icon whose texture failed to load is neither shown nor reported; the next one is picked.
            if (loader.IsFaulted)
            {
                UpdateIcon(true);
                yield break;
            }
            init(myFile);

            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(true);
            }

            BannerRouter.SetEvent(RouterEvent.SHOWI, myFile.check);
            yield return new WaitForSeconds(rotationPeriod);
        }
        // Reached after an icon was shown for rotationPeriod or when no icon was held; picks the
        // next one and restarts the cycle.
        UpdateIcon(true);
    }


    /// <summary>
    /// Forwards the held file; ClickIcon only logs when it is null.
    /// </summary>
    public override void OnPointerClick(PointerEventData eventData)
    {
        BannerRouter.ClickIcon(myFile);
    }
}
