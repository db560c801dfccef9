/*
 * Connection state, protocol and API version reported for one service endpoint at a given address.
 */
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Virtualization.Models
{
    public class InfrastructureService
    {
        public ServiceAddress Address { get; set; }

        public string Protocol  { get; set; }

        public string Version  { get; set; }

        public ConnectionStatus ConnectionStatus { get; set; }

        public ConnectionError ConnectionError { get; set; }
    }
}
