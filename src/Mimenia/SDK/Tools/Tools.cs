using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
    /// <summary>
    /// A JSON object with the text round trip the SDK saves and reads.
    /// </summary>
    public class JsonObject : JObject
    {
        public JsonObject() { }

        JsonObject(JObject other) : base(other) { }

        public string ToJson()
        {
            return ToString(Formatting.None);
        }

        public static JsonObject FromJson(string json)
        {
            return new JsonObject(JObject.Parse(json));
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Runs the action on a later frame.
        /// </summary>
        public static Coroutine CallTimeout(this MonoBehaviour owner, Action action)
        {
            return owner.StartCoroutine(CallLater(action));
        }

        static IEnumerator CallLater(Action action)
        {
            yield return null;
            action();
        }

        /// <summary>
        /// Sets the key's value, adding the key when missing.
        /// </summary>
        public static void Replace<K, V>(this Dictionary<K, V> dictionary, K key, V value)
        {
            dictionary[key] = value;
        }
    }
}
