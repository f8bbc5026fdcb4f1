using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;

namespace Mimenia.SDK
{
    /// <summary>
    /// The player. Current is the own player; Active is the one on screen, another player's while
    /// visiting.
    /// </summary>
    public class Player
    {
        const string LAST_DATE_KEY = "player_last_date";

        public static Player Current;
        public static Player Active;
        public static Action<Player, bool> OnLoaded;
        public static Action<Player> OnLevelUp;

        /// <summary>
        /// Signed in to the social platform.
        /// </summary>
        public static bool FBAvailible
        {
            get { return !string.IsNullOrEmpty(SocialManager.id); }
        }

        public int level;
        public bool Loaded;
        /// <summary>
        /// The last play date kept was not today when the player loaded.
        /// </summary>
        public bool IsDateChanged;
        public EntityList Entities = new EntityList();
        public Inventory Items = new Inventory();
        DateTime loadDate;

        public Player(int level)
        {
            this.level = level;
            Current = this;
        }

        /// <summary>
        /// Today is no longer the day the player loaded.
        /// </summary>
        public bool IsDateChangedNow
        {
            get { return DateTime.Today != loadDate; }
        }

        public bool IsCurrent()
        {
            return this == Current;
        }

        public void Load()
        {
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            var isNew = !PlayerPrefs.HasKey(LAST_DATE_KEY);
            IsDateChanged = PlayerPrefs.GetString(LAST_DATE_KEY) != today;
            PlayerPrefs.SetString(LAST_DATE_KEY, today);
            PlayerPrefs.Save();
            loadDate = DateTime.Today;
            Loaded = true;
            Active = this;
            if (OnLoaded != null)
            {
                OnLoaded.Invoke(this, isNew);
            }
        }

        public void LevelUp()
        {
            level++;
            if (OnLevelUp != null)
            {
                OnLevelUp.Invoke(this);
            }
        }
    }
}
