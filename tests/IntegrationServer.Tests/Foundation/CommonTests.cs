/*
 * Table checks of the helpers in Common: the password policy, the folder-boundary test for
 * subdirectories, masking of secrets in text, and recognition of FQDNs, host names, IPv4 addresses
 * and NetBIOS names.
 */
using System.Text.RegularExpressions;
using Common;
using Xunit;

namespace IntegrationServer.Tests.Foundation;

public class CommonTests
{
    [Fact]
    public void PasswordPolicyAcceptsAComplexPasswordAndReportsEachBrokenRule()
    {
        Assert.Empty(PasswordValidator.ValidatePassword("abcDEF12"));

        // Six characters, including a space and two Cyrillic letters, with no upper case or digit,
        // so three rules break; of the three, only the not-allowed characters count as an error.
        var issues = PasswordValidator.ValidatePassword("abc дж");

        Assert.Equal(new[]
        {
            PasswordValidationIssue.TooShort, PasswordValidationIssue.ContainsNotAllowedCharacters,
            PasswordValidationIssue.ComplexityRequirementsNotMet
        }, issues);
        Assert.Equal(new[] { false, true, false }, issues.Select(PasswordValidator.IsError));
    }

    [Fact]
    public void SubdirectoryCheckStopsAtAFolderBoundary()
    {
        // db2 begins with the text of db but is a sibling folder, while a path counts as a
        // subdirectory of itself.
        Assert.False(DirectoryHelpers.IsSubdirectoryOf("/var/opt/viis/db2", "/var/opt/viis/db"));
        Assert.True(DirectoryHelpers.IsSubdirectoryOf("/var/opt/viis/db/x", "/var/opt/viis/db"));
        Assert.True(DirectoryHelpers.IsSubdirectoryOf("/var/opt/viis/db", "/var/opt/viis/db"));
    }

    [Fact]
    public void SensitiveDataIsMaskedInUrlsHeadersAndSshCommands()
    {
        // The before group keeps the key and the empty after group adds nothing, so only the value
        // is replaced: password=secret becomes password=***. The header and sudo masking below
        // don't rest on this pattern.
        var remover = new SensitiveDataRemover(new[] { new Regex("(?<before>password=)[^&]*(?<after>)") });

        Assert.Equal("https://host/login?user=a&password=***&x=1",
            remover.FilterUrl(new Uri("https://host/login?user=a&password=secret&x=1")));
        Assert.Equal("Authorization: Basic ***", remover.FilterHttpHeaders("Authorization: Basic c2VjcmV0"));
        Assert.Equal("echo *** | sudo -kS sh -c \"ls\"", remover.FilterSshCommand("echo p4ss | sudo -kS sh -c \"ls\""));
    }

    /// <summary>
    /// A leading hyphen still passes as a host name but not as an FQDN, while two one-letter
    /// labels, a space or an IP address fail both checks.
    /// </summary>
    [Theory]
    [InlineData("esx-01.example.com", true, true)]
    [InlineData("host1", false, true)]
    [InlineData("-bad.example.com", false, true)]
    [InlineData("bad host.example.com", false, false)]
    [InlineData("a.b", false, false)]
    [InlineData("10.0.0.1", false, false)]
    public void NetworkAddressCheckerTellsFqdnsAndHostNames(string address, bool isFqdn, bool isHostName)
    {
        Assert.Equal(isFqdn, NetworkAddressChecker.IsFqdn(address));
        Assert.Equal(isHostName, NetworkAddressChecker.IsHostName(address));
    }

    /// <summary>
    /// A leading zero in an octet is refused just as an octet above 255 is.
    /// </summary>
    [Theory]
    [InlineData("10.0.0.1", true)]
    [InlineData("10.0.0.256", false)]
    [InlineData("010.0.0.1", false)]
    public void NetworkAddressCheckerTellsIPv4(string address, bool isIPv4)
    {
        Assert.Equal(isIPv4, NetworkAddressChecker.IsIPv4(address));
        Assert.Equal(isIPv4, NetworkAddressChecker.IsCanonicalAddress(address));
    }

    /// <summary>
    /// Sixteen characters pass and seventeen fail; a leading hyphen or digits only are refused.
    /// </summary>
    [Theory]
    [InlineData("SRV-01", true)]
    [InlineData("ABCDEFGHIJKLMNOP", true)]
    [InlineData("ABCDEFGHIJKLMNOPQ", false)]
    [InlineData("-SRV", false)]
    [InlineData("12345", false)]
    public void NetworkAddressCheckerTellsNetBiosNames(string name, bool isNetBios)
    {
        Assert.Equal(isNetBios, NetworkAddressChecker.IsNetBios(name));
    }
}
