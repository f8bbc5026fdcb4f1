using System;

namespace Mimenia.SDK
{
    public static class GameCamera
    {
        [Flags]
        public enum Restrictions { None = 0, Clicks = 1 }

        /// <summary>
        /// What the camera currently forbids; none unless set.
        /// </summary>
        public static Restrictions restrictions = Restrictions.None;

        public static Restrictions GetRestrictions()
        {
            return restrictions;
        }
    }
}
