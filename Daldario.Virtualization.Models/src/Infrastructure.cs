/*
 * Describes one managed virtualization infrastructure: its address, account, type-specific
 * settings and the connection state reported for it. Clone copies nested parts by type: OpenStack
 * copies settings, account domain and connection details, while Xen copies connection details
 * only. Equality looks at identity, address, account and connection state, while the hash uses Id
 * alone, so equal instances always hash alike.
 */
using System;

using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.OpenStack;

namespace Daldario.Virtualization.Models
{
    public class Infrastructure
    {
        /// <summary>
        /// New instances start disconnected, and ConnectionError defaults to NoError.
        /// </summary>
        public Infrastructure()
        {
            Status = ConnectionStatus.Disconnected;
        }

        public Guid Id { get; set; }

        public InfrastructureType Type { get; set; }

        public ServiceAddress Address { get; set; }

        public InfrastructureSpecificSettingsBase SpecificSettings { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public InfrastructureAccount Account { get; set; }

        public ConnectionStatus Status { get; set; }

        public ConnectionError ConnectionError { get; set; }

        public ConnectionDetailsBase ConnectionDetails { get; set; }

        public TimeSpan UpdatePeriod { get; set; }

        public string Edition { get; set; }

        public Infrastructure Clone()
        {
            // Address and Account must be non-null here, otherwise a NullReferenceException is
            // thrown; the account domain is copied only in the OpenStack branch below.
            var infrastructure = new Infrastructure
            {
                Id = Id,
                Type = Type,
                Address = Address.Clone(),
                Name = Name,
                Version = Version,
                Account = new InfrastructureAccount { Name = Account.Name, Password = Account.Password },
                Status = Status,
                ConnectionError = ConnectionError,
                UpdatePeriod = UpdatePeriod,
                Edition = Edition,
            };
            // Types that are neither OpenStack nor Xen leave SpecificSettings and
            // ConnectionDetails null in the copy.
            if (Type.IsOpenStackPlatform())
            {
                infrastructure.Account.Domain = Account.Domain;
                // The cast throws InvalidCastException if an OpenStack infrastructure holds
                // settings of another type.
                var openStackSettings = (OpenStackSpecificSettings)SpecificSettings;
                infrastructure.SpecificSettings = new OpenStackSpecificSettings
                {
                    Protocol = openStackSettings.Protocol,
                    RegionId = openStackSettings.RegionId,
                };
                infrastructure.ConnectionDetails = ConnectionDetails?.Clone();
            }

            if (Type.IsXenPlatform())
            {
                infrastructure.ConnectionDetails = ConnectionDetails?.Clone();
            }

            return infrastructure;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != GetType())
            {
                return false;
            }

            if (obj == this)
            {
                return true;
            }

            var other = (Infrastructure)obj;
            // Name, Version, password, settings, connection details, UpdatePeriod and Edition are
            // not compared, and Address and Account must be non-null on both sides.
            return Id == other.Id &&
                   Type == other.Type &&
                   Address.Equals(other.Address) &&
                   Account.Domain == other.Account.Domain &&
                   Account.Name == other.Account.Name &&
                   Status == other.Status &&
                   ConnectionError == other.ConnectionError;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return $@"['{Id}', '{Type}', '{Address}']";
        }
    }
}
