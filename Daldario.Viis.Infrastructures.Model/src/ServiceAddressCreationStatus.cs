/*
 * Outcome of ServiceAddress.TryCreate: success, or the first check that rejected the input.
 */
namespace Daldario.Viis.Infrastructures.Model
{
    public enum ServiceAddressCreationStatus
    {
        NoError,
        AddressIsEmpty,
        AddressIsTooLong,
        InvalidAddressFormat,
        InvalidHostAddressFormat,
        InvalidPortFormat
    }
}
