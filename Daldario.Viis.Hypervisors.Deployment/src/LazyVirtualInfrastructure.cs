/*
 * Stands in for an infrastructure that is created only on the first Connect. Until then, Name and
 * HypervisorType come from the constructor values, ManagedHosts throws InvalidOperationException,
 * and Dispose and Disconnect do nothing. After that, every member forwards to the created
 * instance.
 */
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Infrastructures.Model;
using System;
using System.Collections.Generic;

namespace Daldario.Viis.Hypervisors.Deployment
{
    public sealed class LazyVirtualInfrastructure : IVirtualInfrastructureEx
    {
        private readonly string _name;
        private readonly HypervisorType _hypervisorType;
        private readonly Func<IVirtualInfrastructureEx> _connectedInfrastructureFactory;
        /// <summary>
        /// Empty until the first Connect. It is assigned at most once, because later Connect calls
        /// reuse the stored instance.
        /// </summary>
        public Maybe<IVirtualInfrastructureEx> Infrastructure { get; private set; } = new();

        public LazyVirtualInfrastructure(
            string name,
            HypervisorType hypervisorType,
            Func<IVirtualInfrastructureEx> connectedInfrastructureFactory)
        {
            _name = name;
            _hypervisorType = hypervisorType;
            _connectedInfrastructureFactory = connectedInfrastructureFactory;
        }

        public string Id => Infrastructure.ResultOr(i => i.Id);

        public bool IsConnected => Infrastructure.ResultOr(i => i.IsConnected);

        public string Name => Infrastructure.ResultOr(i => i.Name, ifEmpty: _name);

        public HypervisorType HypervisorType => Infrastructure.ResultOr(i => i.HypervisorType, ifEmpty: _hypervisorType);

        public IEnumerable<IVirtualInfrastructureEx> ManagedHosts => Infrastructure.ResultOr(
            i => i.ManagedHosts,
            ThrowNotConnectedException<IEnumerable<IVirtualInfrastructureEx>>);

        public void Dispose()
        {
            Infrastructure.Apply(i => i.Dispose());
        }

        public void Connect()
        {
            // The first call builds the infrastructure through the factory and does not call
            // Connect on it. Later calls reconnect the stored instance.
            if (!Infrastructure.HasValue)
                Infrastructure = new(_connectedInfrastructureFactory());
            else
                Infrastructure.Value.Connect();
        }

        public void Disconnect()
        {
            Infrastructure.Apply(i => i.Disconnect());
        }

        /// <summary>
        /// Generic so that it fits the delegate type ResultOr expects for any member's result type.
        /// </summary>
        private static T ThrowNotConnectedException<T>() =>
            throw new InvalidOperationException("The infrastructure needs to be initialized with Connect().");
    }
}
