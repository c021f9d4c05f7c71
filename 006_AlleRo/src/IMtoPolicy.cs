/*
 * Describes a password policy: required length, allowed character categories and how many are
 * required, excluded characters and passwords, and a minimum quality score.
 */
using System;

namespace AlleRo
{
    public interface IMtoPolicy
    {
        Guid Id { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        /// <summary>
        /// Implementers must reproduce this property name exactly as spelled, or the interface is
        /// not satisfied.
        /// </summary>
        int PasswordLenght { get; set; }
        bool UpperCase { get; set; }
        bool LowerCase { get; set; }
        bool Numbers { get; set; }
        bool SpecialChars { get; set; }
        int RequiredCategories { get; set; }
        bool Space { get; set; }
        bool SimilarChars { get; set; }
        string NotAllowedChars { get; set; }
        string SpecialCharList { get; set; }
        string NotAllowedPasswords { get; set; }
        int NotAllowedPasswordCount { get; set; }
        bool NotAllowedPasswordUsername { get; set; }
        int MinimumPasswordQuality { get; set; }
    }
}
