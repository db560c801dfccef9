using System.Collections.Generic;
using System.Threading.Tasks;
using Daldario.Viis.Infrastructures.NsxT.Model;

namespace Daldario.Viis.Infrastructures.NsxT;

/// <summary>
/// Connect and TestConnection take the same credentials and report failure through
/// NsxTConnectionException.
/// </summary>
public interface INsxTClient
{
    /// <summary>
    /// Попытка подключения к NSX-T
    /// </summary>
    /// <exception cref="NsxTConnectionException"></exception>
    Task TestConnection(string address, string username, string password);

    /// <summary>
    /// Попытка подключения к NSX-T
    /// </summary>
    /// <exception cref="NsxTConnectionException"></exception>
    Task Connect(string address, string username, string password);

    /// <summary>
    /// Synchronous, unlike the other members, so callers need not await it.
    /// </summary>
    void Disconnect();

    /// <summary>
    /// Проверяет соединение с NSX-T
    /// </summary>
    Task CheckConnection();

    /// <summary>
    /// Возвращает список виртуальных машин <see cref="VirtualMachine"/>
    /// </summary>
    Task<List<VirtualMachine>> GetVirtualMachines();

    /// <summary>
    /// Возвращает виртуальную машину <see cref="VirtualMachine"/> по ее ExternalId
    /// </summary>
    Task<VirtualMachine> GetVirtualMachine(string externalId);

    /// <summary>
    /// Возвращает Tags применяемые к <see cref="VirtualMachine"/>
    /// </summary>
    Task<List<Tag>> GetVirtualMachineTags(string externalId);

    /// <summary>
    /// Заменяет тэги <see cref="VirtualMachine"/> у которых scope отмечен как свойство
    /// на аналоги из списка <paramref name="tags"/> или полностью удаляет заменяемый тэг, в случае если
    /// его аналога нет в списке <paramref name="tags"/>
    /// </summary>
    Task UpdateVirtualMachineTags(string externalId, List<Tag> tags);
}
