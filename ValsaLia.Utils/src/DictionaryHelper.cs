/*
 * Checks a dictionary for a key, ignoring case when the key is a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValsaLia.Utils
{
    public class DictionaryHelper
    {
        /// <summary>
        /// 忽略Key大小写 是否包含指定键
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionary"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool ContainsKeyIgnoreCase<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key)
        {
            var keyString = key as string;

            // For string keys, all keys are scanned and compared in invariant culture, ignoring
            // case. Other keys use the normal lookup, where a null key makes ContainsKey throw
            // ArgumentNullException.
            return keyString != null
                ? dictionary.Keys.OfType<string>().Any(k => string.Equals(k, keyString, StringComparison.InvariantCultureIgnoreCase))
                : dictionary.ContainsKey(key);
        }
    }
}
