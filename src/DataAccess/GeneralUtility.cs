/*
 * Looks up values in lists of key-value pairs, either by key or in reverse by value. Each method
 * scans the whole list, keeps the last match, and returns 0 or an empty string when nothing
 * matches.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace DataAccess
{
    class GeneralUtility
    {
        public static int selectIntegerValueByIntegerKey(int argKey, List<KeyValuePair<int, int>> argSearchList)
        {
            int intValue = 0;

            // Each match overwrites the result, so with duplicate keys the last one wins: pairs
            // 5→1 then 5→2 give 2.
            foreach (KeyValuePair<int, int> item in argSearchList.Where(x => x.Key == argKey))
            {
                intValue = item.Value;
            }

            return intValue;
        }

        public static string selectStringValueByIntegerKey(int argKey, List<KeyValuePair<int, string>> argSearchList)
        {
            string stringValue = string.Empty;

            foreach (KeyValuePair<int, string> item in argSearchList.Where(x => x.Key == argKey))
            {
                stringValue = item.Value;
            }

            return stringValue;
        }

        public static string selectStringValueByStringKey(string argKey, List<KeyValuePair<string, string>> argSearchList)
        {
            string stringValue = string.Empty;

            // Upper-casing both sides makes the match case-insensitive, so key "abc" finds an
            // entry stored as "ABC".
            foreach (KeyValuePair<string, string> item in argSearchList.Where(x => x.Key.ToUpper() == argKey.ToUpper()))
            {
                stringValue = item.Value;
            }

            return stringValue;
        }

        public static int selectIntKeyByStringValue(string argValue, List<KeyValuePair<int, string>> argSearchList)
        {
            int intValue = 0;

            // Matches on the value and returns its key, so a miss returns 0, the same as a real
            // key of 0.
            foreach (KeyValuePair<int, string> item in argSearchList.Where(x => x.Value.ToUpper() == argValue.ToUpper()))
            {
                intValue = item.Key;
            }

            return intValue;
        }
    }
}
