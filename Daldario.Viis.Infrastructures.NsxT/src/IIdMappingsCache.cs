namespace Daldario.Viis.Infrastructures.NsxT;

/// <summary>
/// Maps NSX-T ExternalId to BIOS UUID, so callers holding only a BIOS UUID can address the machine.
/// </summary>
public interface IIdMappingsCache
{
    /// <summary>
    /// Добавляет данные о виртуальной машине в кэш
    /// </summary>
    /// <param name="externalId">ID виртуальной машины в NSX-T</param>
    /// <param name="biosUuid">BIOS UUID виртуальной машины</param>
    void Add(string externalId, string biosUuid);

    /// <summary>
    /// Возвращает ExternalId виртуальной машины по BIOS UUID
    /// </summary>
    string GetExternalIdByBiosUuid(string biosUuid);
}
