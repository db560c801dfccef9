/*
 * Checks ServiceAddress.TryCreate, which parses "host" or "host:port". It returns a status and
 * sets the address only on NoError. On every refused input the address is null.
 */
using Daldario.Viis.Infrastructures.Model;
using Xunit;

namespace IntegrationServer.Tests.Models;

public class ServiceAddressTests
{
    [Fact]
    public void IpWithPortAndFqdnAreParsed()
    {
        Assert.Equal(ServiceAddressCreationStatus.NoError, ServiceAddress.TryCreate("10.0.0.5:8006", out var withPort));
        Assert.Equal("10.0.0.5", withPort.Host.AsString);
        Assert.Equal(8006, withPort.Port.Value.AsInt);
        // An address rebuilt from the parsed host and port through ExplicitServiceAddress equals
        // the parsed one.
        Assert.Equal(new ExplicitServiceAddress(withPort.Host, withPort.Port.Value).AsServiceAddress(), withPort);

        Assert.Equal(ServiceAddressCreationStatus.NoError, ServiceAddress.TryCreate("vcenter.example.com", out var fqdn));
        Assert.True(fqdn.Host.IsFqdn);
        Assert.False(fqdn.Port.HasValue);
    }

    /// <summary>
    /// Each case maps one input to a status: an empty string, three colon-separated parts, a host
    /// containing a space and '!', and port 70000, which is above 65535.
    /// </summary>
    [Theory]
    [InlineData("", ServiceAddressCreationStatus.AddressIsEmpty)]
    [InlineData("a:b:c", ServiceAddressCreationStatus.InvalidAddressFormat)]
    [InlineData("bad host!:22", ServiceAddressCreationStatus.InvalidHostAddressFormat)]
    [InlineData("10.0.0.5:70000", ServiceAddressCreationStatus.InvalidPortFormat)]
    public void InvalidAddressesAreRefusedWithTheirStatus(string value, ServiceAddressCreationStatus status)
    {
        Assert.Equal(status, ServiceAddress.TryCreate(value, out var address));
        Assert.Null(address);
    }
}
