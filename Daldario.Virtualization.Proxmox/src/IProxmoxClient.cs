/*
 * Minimal client contract: a typed GET of an API path, plus disposal.
 */
using System;

namespace Daldario.Virtualization.Proxmox;

public interface IProxmoxClient : IDisposable
{
    T Get<T>(string path);
}
