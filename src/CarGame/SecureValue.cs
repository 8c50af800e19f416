/*
 * Encrypts values with StringCipher under a key kept in a static field, and decrypts them back.
 * Ints and floats are turned into strings before encryption and parsed again after decryption.
 * Lists are joined with ';' before encryption and split after it, with empty pieces removed. Every
 * typed Decrypt goes through the string Decrypt, so a null or empty decryption result makes it
 * return its default.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Collections.Generic;

namespace CarGame
{
    // 값을 안전하게 가지고 있음.
    public static class SecureValue
    {
        /// <summary>
        /// The static constructor builds _key in two steps and runs before any member of the class
        /// is first used, so every Encrypt and Decrypt sees the complete key.
        /// </summary>
        static SecureValue()
        {
            _key = "b06";
            _key += "qdri02l";
        }

        static string _key;

        public static string Encrypt(string value)
        {
            return StringCipher.Encrypt(value, _key);
        }

        public static string Decrypt(string value, string defaultValue)
        {
            var result = StringCipher.Decrypt(value, _key);

            // An empty or null result from StringCipher.Decrypt is treated as failure, so a stored empty string
            // also comes back as defaultValue.
            if (string.IsNullOrEmpty(result))
            {
                return defaultValue;
            }

            return result;
        }

        // 숫자로 저장.

        public static string Encrypt(int value)
        {
            return Encrypt(value.ToString());
        }

        /// <summary>
        /// Passes string.Empty as the inner default, so a failed decryption reaches int.TryParse as
        /// an empty string and the method returns defaultValue; TryParse overwrites the starting
        /// value of parsed either way.
        /// </summary>
        public static int Decrypt(string value, int defaultValue)
        {
            var result = Decrypt(value, string.Empty);
            var parsed = defaultValue;

            if (int.TryParse(result, out parsed))
            {
                return parsed;
            }

            return defaultValue;
        }

        // 숫자로 저장.

        public static string Encrypt(float value)
        {
            // The invariant culture writes 1.5 as "1.5" under every device locale, which matches
            // the invariant parse in the float Decrypt below.
            return Encrypt(value.ToString(CultureInfo.InvariantCulture));
        }

        public static float Decrypt(string value, float defaultValue)
        {
            var result = Decrypt(value, string.Empty);
            var parsed = defaultValue;

            // These styles accept a sign, a decimal point, group separators, an exponent and
            // surrounding spaces, so both " -1.5E-05 " and "1,000.5" parse; anything else returns
            // defaultValue.
            if (float.TryParse(result, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out parsed))
            {
                return parsed;
            }

            return defaultValue;
        }

        // 리스트로 저장.

        public static string Encrypt(List<int> values)
        {
            List<string> convert = new List<string>();

            foreach (var i in values)
            {
                convert.Add(i.ToString());
            }

            var combine = string.Join(";", convert.ToArray());
            return SecureValue.Encrypt(combine);
        }

        public static List<int> DecryptIntList(string value)
        {
            var result = SecureValue.Decrypt(value, string.Empty);
            // An empty list encrypts an empty string, and its decryption falls back to
            // string.Empty, so it comes back as an empty list. Items that fail to parse are
            // skipped, so "1;x;3" gives [1, 3].
            var components = result.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            var convert = new List<int>();

            foreach (var i in components)
            {
                var parsed = 0;
                if (int.TryParse(i, out parsed))
                {
                    convert.Add(parsed);
                }
            }

            return convert;
        }

        public static string Encrypt(List<string> values)
        {
            var combine = string.Join(";", values.ToArray());
            return SecureValue.Encrypt(combine);
        }

        public static List<string> DecryptStringList(string value)
        {
            // Empty items are removed by the split, so a list of "a", "" and "b" comes back as "a"
            // and "b".
            var result = SecureValue.Decrypt(value, string.Empty);
            var components = result.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            List<string> convert = new List<string>(components);
            return convert;
        }
    }
}
