/*
 * Runs one persistent BannerRouter that downloads a tab-separated config of promoted apps,
 * registers their picture and icon files in a FileLoader, and hands out weighted random banners
 * and icons to callers such as BannerRouterButton. Events such as FIRST, LOGIN, CLICK or SHOWI are
 * gathered in a static dictionary and posted to the server, either at once or after a 10 second
 * delay. A successful delayed reply longer than five characters becomes the new config, is parsed
 * on a worker thread, and its loaded files move into the banner and icon lists before Updated
 * fires. Per-link install states and the file list are saved to PlayerPrefs under "twist", and a
 * countdown in Update either requests the config or opens a window.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using System.Collections;
using Mimenia.SDK.Config;
using Mimenia.SDK.Tools;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using UnityEngine.Events;

namespace Mimenia.SDK.BannerRouter
{
    public class BannerRouter : MonoBehaviour
    {
        /// <summary>
        /// Countdown in seconds armed by ResetTimer.
        /// </summary>
        const float TIMER_DEFAULT = 300f;
        /// <summary>
        /// Short retry interval used while a condition in Update or ShowBannerQueyed is not yet
        /// met.
        /// </summary>
        const float TIMER_MIN_TIME = 5f;

        static string _serverAddress = null;
        /// <summary>
        /// Built on first use from the config URL, platform and bundle identifier, then cached for
        /// all requests.
        /// </summary>
        static string serverAddress
        {
            get
            {
                if (string.IsNullOrEmpty(_serverAddress))
                {
                    _serverAddress = BannerRouterConfig.serverURL + BundleManager.platform.ToString() + "/" + CurrentBundle.identifier + "/index4.php";
                }
                return _serverAddress;
            }
        }

        /// <summary>
        /// Set by the first Awake; later copies destroy themselves, so static members always act on
        /// this one.
        /// </summary>
        public static BannerRouter instance;
        #region Install&Rewards

        /// <summary>
        /// Install state per app link: 0 not present, 1 clicked, 2 found installed with reward
        /// pending, 3 collected or already present when first seen.
        /// </summary>
        static Dictionary<string, int> _installState = new Dictionary<string, int>();

        /// <summary>
        /// Reward per newly installed game, multiplied by the number of games in the dialog.
        /// </summary>
        public int InstallRewardRubies;

        #endregion

        /// <summary>
        /// Invoked with true whenever new banners or icons were added to the lists.
        /// </summary>
        public static Action<bool> Updated;

        #region SHOW SUPERFRIENDLY BUTTON

        /// <summary>
        /// float.MaxValue means disabled; ResetTimer arms only above 1000, so a running countdown
        /// is not restarted, e.g. with 120 seconds left a call does nothing.
        /// </summary>
        static float _timer = float.MaxValue;
        public static void ResetTimer()
        {
            if (_timer > 1000f)
                _timer = TIMER_DEFAULT;
        }
        static void HoldTimer()
        {
            _timer = TIMER_MIN_TIME;
        }
        static void DisableTimer()
        {
            _timer = float.MaxValue;
        }
        /// <summary>
        /// When the countdown expires it first holds for 5 seconds, so if neither branch applies
        /// the check repeats shortly. With no banners and a loaded player it requests the config;
        /// at level 4 or above with the active player current it disables the timer and queues the
        /// window. Reading banners here may itself trigger CheckChangesWhenLoaded.
        /// </summary>
        private void Update()
        {
            _timer -= UnityEngine.Time.deltaTime;
            if (_timer < 0f)
            {
                HoldTimer();
                if (banners.Count < 1 && Player.Current.Loaded)
                {
                    StartCoroutine(send(0f, true));
                }
                else if (Player.Current != null && Player.Current.level >= 4 && Player.Active.IsCurrent())
                {
                    DisableTimer();
                    ShowBannerQueyed();
                }
            }
        }
        /// <summary>
        /// While GameCamera restricts clicks the timer is held and Update retries in 5 seconds;
        /// otherwise a window is queued after a timeout, chosen by Player.FBAvailible.
        /// </summary>
        public void ShowBannerQueyed()
        {
            if ((GameCamera.GetRestrictions() & GameCamera.Restrictions.Clicks) == 0)
            {
                this.CallTimeout(() => {
                    GUIManager.Instance.CallInQueue(() => {
                        if (Player.FBAvailible)
                        {
                            GUIManager.Instance.OpenWindow<UISuperFriendly>();
                        }
                        else
                        {
                            QuitWindow.Show(false, string.Empty);
                        }
                    },false,false,false);
                });
            }
            else
            {
                HoldTimer();
            }
        }

        #endregion

        /// <summary>
        /// True when no saved "twist" data existed; Start uses it to choose between the FIRST and
        /// LOGIN events.
        /// </summary>
        bool isFirstLoad = true;
        FileLoader files;
        LoadedFile config;

        /// <summary>
        /// The surviving instance persists across scenes, creates the FileLoader for the server
        /// address, hooks file loads to CheckChangesWhenLoaded, arms the timer and rechecks
        /// installs after each player load.
        /// </summary>
        void Awake()
        {
            if (BannerRouter.instance == null)
            {
                DontDestroyOnLoad(gameObject);
                instance = this;
                files = new FileLoader("twist",this,serverAddress);
                files.FileLoaded += CheckChangesWhenLoaded;
                ResetTimer();

                Player.OnLoaded += (_player, _first) => {
                    if (Player.FBAvailible)
                    {
                        CheckInstalledGames(true);
                    }
                };
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Restores saved files and install states before looking up the config settings file.
        /// FIRST or LOGIN then goes through SetEvent's delayed branch, so the first config request
        /// is sent about 10 seconds later.
        /// </summary>
        void Start()
        {
            
            Deserialize();

            config = files.getFile("config", FileType.SETTINGS);

            if(isFirstLoad)
            {
                SetEvent(RouterEvent.FIRST);
            }
            else
            {
                SetEvent(RouterEvent.LOGIN);
            }
        }

        void OnApplicationPause(bool p)
        {
            // Re-arms the countdown on pause for players below level 5 or when the player's date
            // changed.
            if (Player.Current.level < 5 || Player.Current.IsDateChanged || Player.Current.IsDateChangedNow)
            {
                ResetTimer();
            }
        }

        void OnDisable()
        {
            // NONE flushes pending events at once instead of leaving them to the delayed send.
            SetEvent(RouterEvent.NONE);
        }

        /// <summary>
        /// Matches each trimmed, lowercased header to the cell at the same position, e.g. headers
        /// name, checksum, art, icon with row A, abc, p.png, i.png register a picture and an icon
        /// named A with checksum abc. Unknown columns are ignored. A row whose cell count differs
        /// is skipped and logged only if some cell is non-empty, so blank lines, which split into
        /// one empty cell, pass silently.
        /// </summary>
        void PrepareFiled(string[] columns, string[] data)
        {
            string name = string.Empty;
            string checksum = string.Empty;
            string link = string.Empty;
            string picture = string.Empty;
            string icon = string.Empty;
            string percent = string.Empty;
            string time = string.Empty;

            if (columns != null && data!=null && columns.Length == data.Length)
            {
                for (int i = 0; i < columns.Length; i++)
                {
                    switch (columns[i].Trim().ToLower())
                    {
                        case "name":
                            name = data[i].Trim();
                            break;
                        case "checksum":
                            checksum = data[i].Trim();
                            break;
                        case "link":
                            link = data[i].Trim();
                            break;
                        case "art":
                            picture = data[i].Trim();
                            break;
                        case "icon":
                            icon = data[i].Trim();
                            break;
                        case "perc":
                            percent = data[i].Trim();
                            break;
                        case "time":
                            time = data[i].Trim();
                            break;
                        default:
                            break;
                    }
                }
                RegisterFile(picture, FileType.PICTURE, checksum, name, link, percent, time);
                RegisterFile(icon, FileType.ICON, checksum, name, link, percent, time);
            }
            else if (data != null && data.Length > 0)
            {
                string stringData = string.Empty;
                bool isError = false;
                foreach (string i in data)
                {
                    stringData += i + "|";
                    if (!string.IsNullOrEmpty(i))
                    {
                        isError = true;
                    }
                }
                if (isError)
                {
                    Debug.LogError("error parcing " + stringData);
                }
            }
        }
        /// <summary>
        /// Looks up the file by app name and type; a changed checksum replaces the url and clears
        /// the file so it is fetched again. Empty weight or time leave the stored values untouched,
        /// and fileActual is set on each file reached here, after the Actualize(false) call that
        /// precedes parsing.
        /// </summary>
        void RegisterFile(string _url, FileType _type, string _checksum, string _appName, string _appLink, string _percent, string _time)
        {
            LoadedFile myFile;
            lock (_time)
            {
                myFile = files.getFile(_appName, _type);
            }
            if (myFile == null)
                return;
            if (myFile.check != _checksum)
            {
                myFile.url = _url;
                myFile.Clear();
            }
            myFile.link = _appLink;
            myFile.check = _checksum;
            myFile.SetValue(FileParam.DESCR, _appName);
            if (!string.IsNullOrEmpty(_percent))
            {
                myFile.SetValue(FileParam.WEIGHT, _percent);
            }
            if (!string.IsNullOrEmpty(_time))
            {
                myFile.SetValue(FileParam.DELAY, _time);
            }
            myFile.fileActual = true;
        }
        
        /// <summary>
        /// isConfigLoading makes a second call ignored while a parse is running; the routine clears
        /// it at its end.
        /// </summary>
        private void WhenConfigFileLoaded()
        {
            if (isConfigLoading)
                return;
            isConfigLoading = true;

            StartCoroutine(WhenConfigFileLoadedRoutine());
        }
        /// <summary>
        /// Parses on a worker thread, then spreads the follow-up steps over frames: prune, update
        /// files, check installs, move loaded files into the lists at 0.1 s per file, raise Updated
        /// if anything was added, and save. A faulted task also ends the wait, and the remaining
        /// steps still run.
        /// </summary>
        IEnumerator WhenConfigFileLoadedRoutine()
        {

            var task = Task.Run(WhenConfigFileLoadedAsync);
            while (!task.IsCompleted)
            {
                yield return null;
            }

            yield return null;
            files.DelNonActual();

            yield return null;
            files.UpdateFiles();

            yield return null;
            CheckInstalledGames(true);

            var hasNew = false;
            foreach (var f in files.files)
            {
                if (f.type == FileType.PICTURE && f.loaded && !_banners.Contains(f))
                {
                    _banners.Add(f);
                    hasNew = true;
                    if (!_installState.ContainsKey(f.link))
                    {
                        // A link seen for the first time starts at 3 when its app is already
                        // installed, so it is never rewarded, and at 0 otherwise.
                        _installState[f.link] = NativeTools.CheckPackageAppIsPresent(NativeTools.BundleFromLink(f.link),false) ? 3 : 0;
                    }
                }
                if (f.type == FileType.ICON && f.loaded && !_icons.Contains(f))
                {
                    _icons.Add(f);
                    hasNew = true;
                }
                yield return new WaitForSeconds(0.1f);
            }

            NativeTools.CheckPackageAppIsPresentFinalize();

            if (hasNew)
            {
                if (Updated != null)
                {
                    Updated.Invoke(true);
                }
            }

            yield return null;

            Serialize();

            isConfigLoading = false;
        }
        /// <summary>
        /// The first line supplies the column headers and each later line is one row. Each line is
        /// followed by a 100 ms pause, so a 20-line config takes about two seconds.
        /// </summary>
        async Task WhenConfigFileLoadedAsync()
        {
            files.Actualize(false);

            var lines = config.asString.Split(new char[] { '\n' });
            string[] columns = null;
            foreach (var line in lines)
            {
                var data = line.Split(new char[] { '\t' });
                if (columns == null)
                {
                    columns = data;
                }
                else
                {
                    PrepareFiled(columns, data);
                }

                await Task.Delay(100);
            }
        }
        /// <summary>
        /// Regaining focus rechecks installs, catching games installed while the app was in the
        /// background.
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus)
            {
                CheckInstalledGames(true);
            }
        }
        /// <summary>
        /// Skips links at 3; links whose app is now present move to 2 and are counted with their
        /// banner description, the rest drop to 0, so a clicked link at 1 falls back when nothing
        /// was installed. Links left at 2 by an uncollected dialog are counted again. The dialog
        /// shows InstallRewardRubies times the count, e.g. 2 games at 10 each show 20.
        /// </summary>
        static void CheckInstalledGames(bool reward)
        {
            int installCount = 0;
            string names = string.Empty;

            var list = new List<string>(_installState.Keys);

            foreach (var link in list)
            {
                if (_installState[link] > 2)
                    continue;
                if (NativeTools.CheckPackageAppIsPresent(NativeTools.BundleFromLink(link), false))
                {
                    installCount++;
                    _installState[link] = 2;
                    var banner = banners.Find(b => b.link == link);
                    if (banner != null)
                        names += "\n" + banner.GetValue(FileParam.DESCR);
                }
                else
                {
                    _installState[link] = 0;
                }
            }
            NativeTools.CheckPackageAppIsPresentFinalize();

            if (installCount == 0)
                return;

            // Passed to AddItem as a view object when the player has a "Storage" entity, otherwise
            // null.
            var ent = Player.Current.Entities.GetEntity("Storage");
            UnityAction action = () =>
            {
                // States move to 3 only when the player collects, so a dismissed dialog is offered
                // again on the next check; a game already collected through another dialog pays nothing.
                int collected = 0;
                foreach (var t in list)
                {
                    if (_installState[t] == 2)
                    {
                        _installState[t] = 3;
                        collected++;
                    }
                }
                Player.Current.Items.AddItem(ItemDatabase.instance.bankCurrencyId, instance.InstallRewardRubies * collected, ent != null ? ent.ViewGameObject : null, StatisticTag.BTAPP, ProcessMethod.LEVELUP);
                instance.Serialize();
                GUIManager.Instance.OpenWindow<UISuperFriendly>();
            };
            // The shown amount uses installCount from this check, while the payout uses how many
            // links are still at 2 when the button is pressed.
            UIDialog.ShowQueued(Language.Get("gift_default_title"), Language.Get("Twist_reward", installCount.ToString()) + names,
                new List<Item>(){ 
                new Item(Player.Current.Items.Gems.id, instance.InstallRewardRubies * installCount) }, new UIDialogButton.Data[]{
                new UIDialog.ButtonDefault(Language.Get("collect"), ()=> {
                    action.Invoke();
                })});
        }

        /// <summary>
        /// Same transfer of loaded files into the lists as the config routine, done synchronously,
        /// returning whether anything was added.
        /// </summary>
        private bool CheckChanges()
        {
            bool dataChanged = false;
            foreach (var f in files.files)
            {
                if (f.type == FileType.PICTURE && f.loaded && !_banners.Contains(f))
                {
                    _banners.Add(f);
                    dataChanged = true;
                    if (!_installState.ContainsKey(f.link))
                    {
                        _installState[f.link] = NativeTools.CheckPackageAppIsPresent(NativeTools.BundleFromLink(f.link), false) ? 3 : 0;
                    }
                }
                if (f.type == FileType.ICON && f.loaded && !_icons.Contains(f))
                {
                    _icons.Add(f);
                    dataChanged = true;
                }
            }
            NativeTools.CheckPackageAppIsPresentFinalize();
            return dataChanged;
        }
        /// <summary>
        /// Handles FileLoader.FileLoaded and the empty-list fallback in the getters; saves after
        /// each call, whether or not anything changed.
        /// </summary>
        void CheckChangesWhenLoaded(bool isFinished)
        {
            if (CheckChanges() && Updated != null)
            {
                Updated.Invoke(true);
            }
            Serialize();
        }
        /// <summary>
        /// Stores the file list and install states together as JSON under "twist".
        /// </summary>
        void Serialize()
        {
            var data = new JsonObject();
            data["list"] = files.Serialize();

            var installsObj = new JsonObject();
            foreach (KeyValuePair<string, int> pair in _installState)
            {
                installsObj.Add(pair.Key, pair.Value);
            }
            data["install"] = installsObj;

            PlayerPrefs.SetString("twist", data.ToJson());
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Any exception is swallowed, leaving whatever state was already set. isFirstLoad is
        /// decided before parsing, so unreadable saved data still counts as a later login. Install
        /// states are replaced only when the "install" key exists.
        /// </summary>
        void Deserialize()
        {
            try
            {
                string data = PlayerPrefs.HasKey("twist") ? PlayerPrefs.GetString("twist") : string.Empty;
                isFirstLoad = string.IsNullOrEmpty(data);

                if (!string.IsNullOrEmpty(data))
                {
                    var obj = JsonObject.FromJson(data);
                    if (obj == null)
                    {
                        return;
                    }
                    if (obj.ContainsKey("list"))
                    {
                        files.Deserialize(obj["list"].ToString());
                    }

                    if (obj.ContainsKey("install"))
                    {
                        _installState.Clear();
                        var installJson = JsonObject.FromJson(obj["install"].ToString());
                        foreach (var pair in installJson)
                        {
                            _installState[pair.Key] = (int)pair.Value;
                        }
                    }
                }
            }
            catch
            {

            }
        }
        #region STATICS

        /// <summary>
        /// Only loaded files are ever added, by CheckChanges or the config routine.
        /// </summary>
        List<LoadedFile> _banners = new List<LoadedFile>();
        List<LoadedFile> _icons = new List<LoadedFile>();

        /// <summary>
        /// Returns null without an instance; an empty list first triggers CheckChangesWhenLoaded,
        /// which also saves to PlayerPrefs on each such read.
        /// </summary>
        static List<LoadedFile> banners
        {
            get
            {
                if (instance == null)
                    return null;
                if (instance._banners == null || instance._banners.Count < 1)
                {
                    instance.CheckChangesWhenLoaded(true);
                }
                return instance._banners;
            }
        }
        static List<LoadedFile> icons
        {
            get
            {
                if (instance == null)
                    return null;
                if (instance._icons == null || instance._icons.Count < 1)
                {
                    instance.CheckChangesWhenLoaded(true);
                }
                return instance._icons;
            }
        }

        /// <summary>
        /// Works on a copy without unloaded files. For pictures, links at 3 are dropped whenever
        /// another remains, so installed games appear only as a last resort; exclude is applied
        /// only if more than one file is left. A weighted pick follows: weights 10, 30, 60 give a
        /// range of 100, and a roll of 35 gives running sums 10 then 40, so the second file wins.
        /// With all weights 0 the roll is 0, nothing exceeds it, and the first file is kept.
        /// </summary>
        static LoadedFile GetRandom(FileType _type, string exclude)
        {
            if ((_type == FileType.PICTURE && (banners == null || banners.Count == 0)) ||
                (_type == FileType.ICON && (icons == null || icons.Count == 0)))
                return null;

            var list = (_type == FileType.PICTURE ? banners : icons).ToList();
            list.RemoveAll(t => !t.loaded);

            if(_type == FileType.PICTURE)
            {
                if (list.Find(f => _installState[f.link] < 3) != null)
                {
                    list.RemoveAll(f => _installState[f.link] == 3);
                }
            }

            if (!string.IsNullOrEmpty(exclude) && list.Count > 1)
            {
                list.RemoveAll(lf => lf.check == exclude);
            }

            int maxRand = 0;
            foreach (var f in list)
            {
                maxRand += f.GetIntValue(FileParam.WEIGHT);
            }

            int rand = UnityEngine.Random.Range(0, maxRand);
            
            int current = 0;
            
            LoadedFile res = null;
            foreach (var f in list)
            {
                current += f.GetIntValue(FileParam.WEIGHT);
                if (res == null || current > rand)
                {
                    res = f;
                }
                if (current > rand)
                {
                    break;
                }
            }

            return res;
        }

        public static LoadedFile GetRandomBanner(string exclude = "")
        {
            return GetRandom(FileType.PICTURE, exclude);
        }

        public static LoadedFile GetRandomIcon(string exclude = "")
        {
            return GetRandom(FileType.ICON, exclude);
        }

        /// <summary>
        /// Falls back to a random banner with no exclusion when no banner has the checksum.
        /// </summary>
        public static LoadedFile FindBanner(string _checksum)
        {
            var finded = banners.Find(b => b.check == _checksum);
            if (finded != null)
                return finded;
            return GetRandomBanner();
        }

        /// <summary>
        /// Sends CLICK immediately and marks the link as clicked unless it is already at 3; the
        /// next install check turns that 1 into 2 or 0.
        /// </summary>
        public static void ClickBanner(LoadedFile pFile)
        {
            if (pFile == null)
            {
                Debug.Log("Empty file ");
                return;
            }

            SetEvent(RouterEvent.CLICK, pFile.check);
            if (!_installState.ContainsKey(pFile.link) || _installState[pFile.link] < 3)
            {
                _installState[pFile.link] = 1;
            }
            NativeTools.OpenURL(pFile.link);
        }

        /// <summary>
        /// Reports ICONGAME when the app is already installed and ICONSTORE otherwise, then opens
        /// the link.
        /// </summary>
        public static void ClickIcon(LoadedFile pFile)
        {
            if (pFile == null)
            {
                Debug.Log("Empty file");
            }
            else
            {
                if (NativeTools.CheckPackageAppIsPresent(NativeTools.BundleFromLink(pFile.link), false))
                    SetEvent(RouterEvent.ICONGAME, pFile.check);
                else
                    SetEvent(RouterEvent.ICONSTORE, pFile.check);
                
                NativeTools.CheckPackageAppIsPresentFinalize();
                NativeTools.OpenAppLink(pFile.link);
            }
        }

        /// <summary>
        /// Pending delayed send; each SetEvent call cancels it before deciding what to do.
        /// </summary>
        static Coroutine _coroutine = null;
        /// <summary>
        /// Events are keyed by type, so one value is held per event. SHOWB, CLICK, LEVEL and SHOWI
        /// go out at once together with everything pending, e.g. LOGIN queued and then SHOWI posts
        /// both and cancels the delayed send. Other events restart a 10 second delay; replies to
        /// the immediate posts are not read, so only the delayed send reloads the config.
        /// </summary>
        public static void SetEvent(RouterEvent pEvent, string pValue = "")
        {
            if (instance == null)
                return;

            if (_coroutine != null)
            {
                instance.StopCoroutine(_coroutine);
                _coroutine = null;
            }

            switch (pEvent)
            {
                case RouterEvent.NONE:
                    if (_events.Count > 0)
                    {
                        makeRequest();
                        _events.Clear();
                    }
                    break;

                case RouterEvent.SHOWB:
                case RouterEvent.CLICK:
                case RouterEvent.LEVEL:
                case RouterEvent.SHOWI:
                    _events.Replace(pEvent, pValue);
                    makeRequest();
                    _events.Clear();
                    break;

                default:
                    _events.Replace(pEvent, pValue);
                    _coroutine = instance.StartCoroutine(send(10f));
                    break;

            }
        }

        /// <summary>
        /// One "byte|value^" entry per pending event, e.g. CLICK with checksum abc gives "3|abc^".
        /// </summary>
        static string StringEvents
        {
            get
            {
                string res = string.Empty;
                
                foreach (KeyValuePair<RouterEvent, string> pair in _events)
                {
                    res += ((byte)pair.Key).ToString() + "|" + pair.Value + "^";
                }
                return res;
            }
        }

        /// <summary>
        /// Separate ETIMER post carrying a group and a settings string with line breaks turned into
        /// spaces; pending events are not touched, and the caller receives the request to wait on.
        /// </summary>
        public static WWW SendRemoteConfigSettings(string pGroup, string pSettings)
        {
            WWWForm form = new WWWForm();
            form.AddField("udid", SystemInfo.deviceUniqueIdentifier);
            form.AddField("imei", NativeTools.IMEI);
            form.AddField("event", ((byte)RouterEvent.ETIMER).ToString());
            form.AddField("grp", pGroup);
            form.AddField("str", pSettings.Replace('\n', ' ').Replace('\r', ' '));
            form.AddField("lang", Language.CurrentLanguage.ToString().ToLower());
            form.AddField("ver", CurrentBundle.version.ToString());
            form.AddField("ins", NativeTools.InstallerId);
            if (!string.IsNullOrEmpty(Mimenia.SDK.SocialPlatforms.SocialManager.id))
            {
                form.AddField("fbid", Mimenia.SDK.SocialPlatforms.SocialManager.id);
            }
            return new WWW(serverAddress, form);
        }

        static Dictionary<RouterEvent, string> _events = new Dictionary<RouterEvent, string>();

        /// <summary>
        /// Starts a post with device, language, version and installer fields plus all pending
        /// events, adding the id field only when it is non-empty; the caller decides whether to
        /// read the reply.
        /// </summary>
        static WWW makeRequest()
        {
            WWWForm form = new WWWForm();
            form.AddField("udid", SystemInfo.deviceUniqueIdentifier);
            form.AddField("imei", NativeTools.IMEI);
            form.AddField("event", StringEvents);
            form.AddField("lang", Language.CurrentLanguage.ToString().ToLower());
            form.AddField("ver", CurrentBundle.version.ToString());
            form.AddField("ins", NativeTools.InstallerId);

            if (!string.IsNullOrEmpty(Mimenia.SDK.SocialPlatforms.SocialManager.id))
            {
                form.AddField("fbid", Mimenia.SDK.SocialPlatforms.SocialManager.id);
            }

            return new WWW(serverAddress, form);
        }

        static bool isConfigLoading = false;
        /// <summary>
        /// Waits, posts the pending events and waits for completion or an error. Only on success
        /// are events cleared, so after an error they ride along with the next request. A reply
        /// longer than five characters becomes the config text and is parsed when _reloadConfig is
        /// true.
        /// </summary>
        static IEnumerator send(float waitTime, bool _reloadConfig = true)
        {
            if (waitTime > 0)
            {
                yield return new WaitForSeconds(waitTime);
            }

            WWW www = makeRequest();
            yield return www;
            while (!www.isDone && string.IsNullOrEmpty(www.error))
            {
                yield return null;
            }
            if (string.IsNullOrEmpty(www.error))
            {
                _events.Clear();
                if (!string.IsNullOrEmpty(www.text) && www.text.Length > 5)
                {
                    instance.config.check = "config";
                    instance.config.asString = www.text;
                    if (_reloadConfig)
                    {
                        instance.WhenConfigFileLoaded();
                    }
                }
            }

            // Cleared even when the routine was started from Update without being stored in
            // _coroutine.
            _coroutine = null;
        }
        #endregion
    }
    /// <summary>
    /// The byte values are what StringEvents and the ETIMER form send to the server, so renumbering
    /// changes what the server receives.
    /// </summary>
    public enum RouterEvent : byte
    {
        NONE = 0, FIRST = 1, LOGIN = 2, CLICK = 3, TIMEOUT=4, QUIT = 5, LEVEL = 6, SHOWB = 7, SHOWI = 8, ETIMER=9, 
        ICONGAME = 10, ICONSTORE = 11, CLOSE = 12, BAN = 13, REMOTED = 20
    }
}
