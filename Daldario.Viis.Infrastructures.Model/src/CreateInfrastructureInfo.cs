/*
 * Holds the data needed to register an infrastructure: its ID, service address, platform type,
 * type-specific settings, an admin account and an optional read-only account. Clone builds a copy
 * with new ID, address and account objects. The copy's Type decides the branch: OpenStack types
 * also get a fresh settings object and the account domains, and other types get neither.
 */
using System;

namespace Daldario.Viis.Infrastructures.Model
{
    public class CreateInfrastructureInfo
    {
        public InfrastructureId Id { get; set; }
        
        public ServiceAddress Address { get; set; }

        public InfrastructureType Type { get; set; }

        public InfrastructureSpecificSettingsBase SpecificSettings { get; set; }

        public InfrastructureAccount AdminAccount { get; set; }

        public InfrastructureAccount ReadonlyAccount { get; set; }

        public CreateInfrastructureInfo Clone()
        {
            // Id, Address and AdminAccount are dereferenced without checks, so each must be
            // non-null before Clone is called; a null one throws NullReferenceException.
            var clonedInfo = new CreateInfrastructureInfo
            {
                Id = new InfrastructureId(this.Id.AsGuid),
                Type = this.Type,
                Address = this.Address.Clone()
            };

            if(clonedInfo.Type.IsOpenStackPlatform())
            {
                // For OpenStack types SpecificSettings must be an OpenStackSpecificSettings; any
                // other runtime type makes this cast throw InvalidCastException.
                var osOriginalSettings = (OpenStack.OpenStackSpecificSettings)this.SpecificSettings;
                clonedInfo.SpecificSettings = new OpenStack.OpenStackSpecificSettings
                {
                    Protocol = osOriginalSettings.Protocol,
                    RegionId = osOriginalSettings.RegionId
                };

                clonedInfo.AdminAccount = new InfrastructureAccount
                {
                    Domain = this.AdminAccount.Domain,
                    Name = this.AdminAccount.Name,
                    Password = this.AdminAccount.Password,
                };

                // The read-only account is optional; when it is absent the copy's stays null.
                if(this.ReadonlyAccount != null)
                {
                    clonedInfo.ReadonlyAccount = new InfrastructureAccount
                    {
                        Domain = this.ReadonlyAccount.Domain,
                        Name = this.ReadonlyAccount.Name,
                        Password = this.ReadonlyAccount.Password,
                    };
                }
            } 
            else
            {
                // For non-OpenStack types no Domain is copied, and the copy's SpecificSettings
                // stays null whatever the source held.
                clonedInfo.AdminAccount = new InfrastructureAccount
                {
                    Name = this.AdminAccount.Name,
                    Password = this.AdminAccount.Password
                };

                if (this.ReadonlyAccount != null)
                {
                    clonedInfo.ReadonlyAccount = new InfrastructureAccount
                    {
                        Name = this.ReadonlyAccount.Name,
                        Password = this.ReadonlyAccount.Password
                    };
                }
            }
            
            return clonedInfo;
        }
    }
}
