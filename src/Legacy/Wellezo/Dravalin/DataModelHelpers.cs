/*
 * Turns loosely typed JSON values into typed data: a dictionary of object values into longs, and
 * single items or lists into types that fill themselves through ILoadJson.LoadJson. Each loader
 * makes a fresh instance per item and treats false as failure.
 */
using System;
using System.Collections.Generic;

namespace Legacy.Wellezo.Dravalin {
    public static class DataModelHelpers {
        public static Dictionary<string, long> ConvertDictionaryValuesToLong(Dictionary<string, object> dict) {
            if (dict == null) return null;

            var newDict = new Dictionary<string, long>();
            foreach (var kvp in dict) {
                // A null value becomes 0, and a non-numeric value makes Convert.ToInt64 throw.
                newDict.Add(kvp.Key, Convert.ToInt64(kvp.Value));
            }
            return newDict;
        }

        public static bool LoadJsonOrDefault<T>(object json, out T obj) where T : ILoadJson, new() {
            obj = new T();
            if (!obj.LoadJson(json)) {
                // The partly loaded instance is discarded, so callers get default (null for
                // classes).
                obj = default(T);
                return false;
            }
            return true;
        }

        public static List<T> ListFromJsonOrDefault<T>(List<object> json) where T : ILoadJson, new() {
            if (json == null) return null;

            List<T> result = new List<T>();
            foreach (var item in json) {
                T loadJson = new T();
                if (!loadJson.LoadJson(item)) {
                    // One failing item drops the whole list rather than returning the items loaded
                    // so far.
                    return null;
                }
                result.Add(loadJson);
            }
            return result;
        }
    }
}
