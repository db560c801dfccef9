/*
 * Rollback step that deletes one port created during SVM deployment; the port id comes from a
 * delegate that is evaluated only when the job runs.
 */
using System;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;
using OpenstackClient.Exceptions;
using OpenstackClient.Interfaces;

namespace Daldario.Viis.Hypervisors.OpenStack.Deployment
{
	public class OpenStackDeletePortStep : IDeployStep
	{
		private readonly IProjectClient _projectClient;

		private readonly Func<string> _getPortUuid;

		private readonly IComponentLogger _logger;

		public string Name => "OpenStackDeletePortStep";

		public bool TreatErrorAsWarning => false;

		public OpenStackDeletePortStep(IProjectClient projectClient, Func<string> getPortUuid, IComponentLogger parentComponentLogger)
		{
			_projectClient = projectClient;
			_getPortUuid = getPortUuid;
			_logger = parentComponentLogger.CreateChildLogger(GetType());
		}

		public IJob Run(ISettingsProvider settingsProvider)
		{
			return TaskJob.StartNew("Delete SVM port", delegate
			{
				try
				{
					// A port that no longer exists counts as success: OpenstackNotFoundException
					// is only traced, so the step completes, while any other exception is not
					// caught here.
					_projectClient.DeletePortAsync(_getPortUuid()).GetResult();
				}
				catch (OpenstackNotFoundException ex)
				{
					_logger.Trace($"Port is already deleted: {ex}");
				}
			}, _logger);
		}
	}
}
