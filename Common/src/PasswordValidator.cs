/*
 * Checks a password against length, character set and complexity rules, and returns every issue it
 * finds rather than stopping at the first. Callers then use IsError to separate the issues that
 * count as errors (too long, or containing a disallowed character) from the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    public static class PasswordValidator
    {
        private const int MinPasswordLength = 8;
        private const int MaxPasswordLength = 60;
        private const string AllowedSpecialCharacters = "!#$%&'()*\"+,-./\\:;<=>_?@[]^`{|}~";
        private const int MinRequirementsMetCount = 3;

        private static readonly PasswordValidationIssue[] ValidationErrors = 
        {
            PasswordValidationIssue.TooLong, 
            PasswordValidationIssue.ContainsNotAllowedCharacters
        };

        public static IList<PasswordValidationIssue> ValidatePassword(string password)
        {
            var issues = new List<PasswordValidationIssue>();
            // A null password throws NullReferenceException here. An empty one is reported as too
            // short and as failing complexity.
            if (password.Length < MinPasswordLength)
                issues.Add(PasswordValidationIssue.TooShort);
            if (password.Length > MaxPasswordLength)
                issues.Add(PasswordValidationIssue.TooLong);

            if (!password.All(IsAllowedCharacter))
                issues.Add(PasswordValidationIssue.ContainsNotAllowedCharacters);

            if (!CheckForComplexityRequirements(password))
                issues.Add(PasswordValidationIssue.ComplexityRequirementsNotMet);

            return issues;
        }

        public static bool IsError(PasswordValidationIssue issue)
        {
            return ValidationErrors.Contains(issue);
        }

        private static bool CheckForComplexityRequirements(string password)
        {
            // Counts how many of four categories appear (lowercase, uppercase, digit and listed
            // special character) and needs at least three. "abcdEF12" meets three and passes;
            // "abcdefgh" meets one and fails.
            var complexityRequirementsMetResult = new[]
            {
                (Func<string, bool>) (str => str.Any(char.IsLower)),
                (Func<string, bool>) (str => str.Any(char.IsUpper)),
                (Func<string, bool>) (str => str.Any(char.IsDigit)),
                (Func<string, bool>) (str => str.Any(c => AllowedSpecialCharacters.Contains(c)))
            }.Count(x => x(password));

            return complexityRequirementsMetResult >= MinRequirementsMetCount;
        }

        private static bool IsAllowedCharacter(char c)
        {
            // Only ASCII letters and digits pass these three checks, so é is rejected here even
            // though char.IsLower counts it toward complexity. A space is not allowed either.
            if (c >= 'a' && c <= 'z') return true;
            if (c >= 'A' && c <= 'Z') return true;
            if (c >= '0' && c <= '9') return true;

            return AllowedSpecialCharacters.Contains(c);
        }
    }
}
