/*
 * Parses an address of the form main or main/virtual-server. TryCreate rejects empty or local
 * addresses, more than two parts, an invalid main host and a virtual server name with forbidden
 * characters, and turns any exception into false. Create only requires the split to succeed.
 * AsString keeps the full input, and MainHostAddress holds the part before the slash.
 */
using System;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Viis.Hypervisors.Core;

public class SecurityCenterHostAddress
{
    private static readonly char[] VirtualServerAddressForbiddenCharacters =
    {
        ' ', '/', '\\', ':', '*', '?', '"', '<', '>', '|'
    };

    public static bool TryCreate(string address, out SecurityCenterHostAddress? securityCenterHostAddress)
    {
        securityCenterHostAddress = null;
        try
        {
            if (String.IsNullOrEmpty(address) || IsLocalAddress(address))
            {
                return false;
            }

            if (!TrySplitToMainAndVServerName(address, out var mainServerAddressName, out var vServerName))
            {
                return false;
            }

            if (!HostAddress.TryCreate(mainServerAddressName, out var mainServerHostAddress))
            {
                return false;
            }

            if (!vServerName.DoesNotContainAnyOf(VirtualServerAddressForbiddenCharacters))
            {
                return false;
            }

            securityCenterHostAddress = new SecurityCenterHostAddress(address, mainServerHostAddress!);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static SecurityCenterHostAddress Create(string address)
    {
        // Applies none of the local-address, host validation or character checks that TryCreate
        // makes.
        if (!TrySplitToMainAndVServerName(address, out var mainServerAddress, out var vServerName))
        {
            throw new ArgumentException($"Proposed Security Center address {address} is not valid", nameof(address));
        }

        return new SecurityCenterHostAddress(address, new HostAddress(mainServerAddress!));
    }

    public string AsString { get; }

    public HostAddress MainHostAddress { get; }

    public override string ToString()
    {
        return AsString;
    }

    private SecurityCenterHostAddress(string address, HostAddress hostAddress)
    {
        AsString = address;
        MainHostAddress = hostAddress;
    }

    private static bool IsLocalAddress(string address)
    {
        // An exact ordinal match on localhost, or any address that begins with 127.
        return address == "localhost" || address.StartsWith("127.", StringComparison.Ordinal);
    }

    private static bool TrySplitToMainAndVServerName(
        string address,
        out string? mainServerAddress,
        out string? virtualServerName)
    {
        // Empty entries are dropped, so leading, trailing or doubled slashes do not count. "sc/vs"
        // and "/sc//vs/" both give main "sc" and virtual server "vs", while "a/b/c" yields three
        // parts and fails.
        var addressParts = address.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
        if (addressParts.Length == 1)
        {
            mainServerAddress = addressParts[0];
            virtualServerName = string.Empty;
        }
        else if (addressParts.Length == 2)
        {
            mainServerAddress = addressParts[0];
            virtualServerName = addressParts[1];
        }
        else
        {
            mainServerAddress = null;
            virtualServerName = null;
            return false;
        }

        return true;
    }
}
