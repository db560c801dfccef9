/*
 * Rollback step that deletes the SVM boot volume, reading the volume id through a delegate when
 * the job runs.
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
	public class OpenStackDeleteVolumeStep : IDeployStep
	{
		private readonly IProjectClient _projectClient;

		private readonly Func<string> _getVolumeUuid;

		private readonly IComponentLogger _logger;

		public string Name => "OpenStackDeleteVolumeStep";

		public bool TreatErrorAsWarning => false;

		public OpenStackDeleteVolumeStep(IProjectClient projectClient, Func<string> getVolumeUuid, IComponentLogger parentComponentLogger)
		{
			_projectClient = projectClient;
			_getVolumeUuid = getVolumeUuid;
			_logger = parentComponentLogger.CreateChildLogger(GetType());
		}

		public IJob Run(ISettingsProvider settingsProvider)
		{
			return TaskJob.StartNew("Delete SVM volume", delegate
			{
				try
				{
					// Not-found is treated as already deleted and only traced; the volume can
					// already be gone because the server's block device mapping sets
					// DeleteOnTermination. Other exceptions are not caught here.
					_projectClient.DeleteVolumeAsync(_getVolumeUuid()).GetResult();
				}
				catch (OpenstackNotFoundException ex)
				{
					_logger.Trace($"Volume is already deleted: {ex}");
				}
			}, _logger);
		}
	}
}
