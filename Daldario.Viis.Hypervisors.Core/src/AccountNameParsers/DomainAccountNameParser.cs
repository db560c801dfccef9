using System;
using System.Text.RegularExpressions;

namespace Daldario.Viis.Hypervisors.Core.AccountNameParsers;

public class DomainAccountNameParser : IAccountNameParser
{
    public static DomainAccountNameParser Instance { get; } = new();

    private const string UserNameGroupName = "userName";
    private const string DomainNameGroupName = "domain";

    private readonly Regex _userPrincipalNameFormatRegex;
    private readonly Regex _downLevelLogonNameFormatRegex;

    public DomainAccountNameParser()
    {
        _userPrincipalNameFormatRegex = new Regex(
            $"^(?<{UserNameGroupName}>[^\\\\,]+)@(?<{DomainNameGroupName}>[^\\\\,]+)$", RegexOptions.CultureInvariant);
        // Both parts exclude '@' and comma, so "CORP\bob" gives domain "CORP" and user "bob". The
        // lookbehind after the backslash rejects a domain that is exactly ".", so ".\bob" does not
        // match.
        _downLevelLogonNameFormatRegex = new Regex(
            $"^(?<{DomainNameGroupName}>[^@,]+)[\\\\](?<!^[\\.][\\\\])(?<{UserNameGroupName}>[^@,]+)$", RegexOptions.CultureInvariant);
    }

    public bool CheckNameSyntax(string accountName)
    {
        // The backslash form excludes '@' and the @ form excludes backslash, so at most one of the
        // two regexes can match a given name.
        return IsDownLevelLogonName(accountName) || IsUserPrincipalName(accountName);
    }

    public string ExtractUserName(string domainAccountName)
    {
        if (!CheckNameSyntax(domainAccountName))
        {
            throw new ArgumentException("Domain account name has invalid format in order to be parsed");
        }

        if (!TryParseAsDownLevelLogonName(domainAccountName, out var parsedUserName, out _))
        {
            // The syntax check passed and the backslash form did not match, so the @ form must
            // match here, and its result is not checked.
            ParseAsUserPrincipalName(domainAccountName, out parsedUserName, out _);
        }

        return parsedUserName;
    }

    public string ExtractDomainName(string domainAccountName)
    {
        if (!CheckNameSyntax(domainAccountName))
        {
            throw new ArgumentException("Domain account name has invalid format in order to be parsed");
        }

        if (!TryParseAsDownLevelLogonName(domainAccountName, out _, out var parsedDomainName))
        {
            ParseAsUserPrincipalName(domainAccountName, out _, out parsedDomainName);
        }

        return parsedDomainName;
    }

    public string ExtractFullyQualifiedAccountName(string domainAccountName)
    {
        if (!CheckNameSyntax(domainAccountName))
        {
            throw new ArgumentException("Domain account name has invalid format in order to be parsed");
        }

        // After validation the input is returned unchanged, in whichever of the two forms it was
        // given.
        return domainAccountName;
    }

    private bool IsUserPrincipalName(string domainAccountName)
    {
        return _userPrincipalNameFormatRegex.IsMatch(domainAccountName);
    }

    private bool IsDownLevelLogonName(string domainAccountName)
    {
        return _downLevelLogonNameFormatRegex.IsMatch(domainAccountName);
    }

    private void ParseAsUserPrincipalName(string domainAccountName, out string parsedUserName, out string parsedDomainName)
    {
        TryExtractUserNameThroughSpecificFormat(domainAccountName, _userPrincipalNameFormatRegex, out parsedUserName, out parsedDomainName);
    }

    private bool TryParseAsDownLevelLogonName(string domainAccountName, out string parsedUserName, out string parsedDomainName)
    {
        return TryExtractUserNameThroughSpecificFormat(domainAccountName, _downLevelLogonNameFormatRegex, out parsedUserName, out parsedDomainName);
    }

    private static bool TryExtractUserNameThroughSpecificFormat(string domainAccountName, Regex userNameFormatRegex, out string parsedUserName, out string parsedDomainName)
    {
        // The outputs start as null, so a failed match returns false with both still null.
        parsedUserName = null;
        parsedDomainName = null;

        var match = userNameFormatRegex.Match(domainAccountName);

        if (!match.Success)
        {
            return false;
        }

        parsedUserName = match.Groups[UserNameGroupName].Value;
        parsedDomainName = match.Groups[DomainNameGroupName].Value;
        return true;
    }
}
