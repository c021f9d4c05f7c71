// Stand-in for the server API client library's password helpers (the library is not in the repo and no registry
// serves it): policy password generation and a strength score.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using VelrivikApi.Data;

namespace VelrivikApi.Managers
{
    public static class PasswordManager
    {
        private const string LowerChars = "abcdefghijklmnopqrstuvwxyz";
        private const string UpperChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string NumberChars = "0123456789";
        private const string DefaultSpecialChars = "!§$%\"&=#_-*+.,:;()[]{}<>";
        /// <summary>Left out unless the policy allows similar characters.</summary>
        private const string SimilarChars = "Il1|O0o";
        private const int MaxTries = 1000;

        /// <summary>
        /// A random password of the policy's length from the classes it enables (one character of each at least),
        /// without its not-allowed characters, that meets the policy and contains none of the forbidden words.
        /// </summary>
        public static string GeneratePolicyPasswordStatic(VelrivikPolicy policy, List<string> forbiddenWords = null)
        {
            string specialChars = (policy.SpecialChars ? (string.IsNullOrEmpty(policy.SpecialCharList) ? DefaultSpecialChars : policy.SpecialCharList) : "")
                                  + (policy.Space ? " " : "");
            List<string> classes = new[] { policy.LowerCase ? LowerChars : "", policy.UpperCase ? UpperChars : "", policy.Numbers ? NumberChars : "", specialChars }
                .Select(c => new string(c.Where(ch => !IsNotAllowed(policy, ch) && (policy.SimilarChars || SimilarChars.IndexOf(ch) < 0)).ToArray()))
                .Where(c => c.Length > 0)
                .ToList();
            if (classes.Count == 0)
                throw new VelrivikApiException(VelrivikApiExceptionCode.Unspecified, "The policy allows no characters");

            string allChars = string.Concat(classes);
            int length = Math.Max(policy.PasswordLenght, classes.Count);
            using (var random = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < MaxTries; i++)
                {
                    char[] chars = classes.Select(c => c[Next(random, c.Length)])
                        .Concat(Enumerable.Range(0, length - classes.Count).Select(_ => allChars[Next(random, allChars.Length)]))
                        .ToArray();
                    for (int j = chars.Length - 1; j > 0; j--)
                    {
                        int k = Next(random, j + 1);
                        (chars[j], chars[k]) = (chars[k], chars[j]);
                    }
                    string password = new string(chars);
                    if (MeetsPolicy(policy, password, forbiddenWords))
                        return password;
                }
            }
            throw new VelrivikApiException(VelrivikApiExceptionCode.Unspecified, "No password meets the policy");
        }

        /// <summary>
        /// 0..100: the password's entropy in bits (length times log2 of the size of the character classes it uses:
        /// 26 lower, 26 upper, 10 digits, 33 others), capped at 100.
        /// </summary>
        public static int GetPasswordStrengthStatic(string password)
        {
            if (string.IsNullOrEmpty(password))
                return 0;
            int pool = (password.Any(char.IsLower) ? 26 : 0) + (password.Any(char.IsUpper) ? 26 : 0)
                       + (password.Any(char.IsDigit) ? 10 : 0) + (password.Any(IsOther) ? 33 : 0);
            return (int)Math.Min(100, password.Length * Math.Log(pool, 2));
        }

        /// <summary>Length, required categories (lower, upper, digit, other), no not-allowed character, minimum quality, no forbidden word.</summary>
        internal static bool MeetsPolicy(VelrivikPolicy policy, string password, IEnumerable<string> forbiddenWords)
        {
            if (string.IsNullOrEmpty(password))
                return false;
            int categories = new[] { password.Any(char.IsLower), password.Any(char.IsUpper), password.Any(char.IsDigit), password.Any(IsOther) }.Count(c => c);
            return password.Length >= policy.PasswordLenght
                   && categories >= policy.RequiredCategories
                   && !password.Any(ch => IsNotAllowed(policy, ch))
                   && GetPasswordStrengthStatic(password) >= policy.MinimumPasswordQuality
                   && (forbiddenWords ?? Enumerable.Empty<string>()).All(w => string.IsNullOrEmpty(w) || password.IndexOf(w, StringComparison.OrdinalIgnoreCase) < 0);
        }

        private static bool IsNotAllowed(VelrivikPolicy policy, char ch)
        {
            return policy.NotAllowedChars != null && policy.NotAllowedChars.IndexOf(ch) >= 0;
        }

        private static bool IsOther(char ch)
        {
            return !char.IsLower(ch) && !char.IsUpper(ch) && !char.IsDigit(ch);
        }

        /// <summary>A uniform random number in [0, n).</summary>
        private static int Next(RandomNumberGenerator random, int n)
        {
            var bytes = new byte[4];
            uint limit = uint.MaxValue - uint.MaxValue % (uint)n;
            uint value;
            do
            {
                random.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            } while (value >= limit);
            return (int)(value % (uint)n);
        }
    }
}
