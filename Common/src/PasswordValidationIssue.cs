/*
 * Reasons a password can fail validation, one value per kind.
 */
namespace Common
{
    public enum PasswordValidationIssue
    {
        TooShort,
        TooLong,
        ContainsNotAllowedCharacters,
        ComplexityRequirementsNotMet
    }
}
