/*
 * Deployment step that deletes the uploaded SVM image by handing the settings and project client
 * to OpenStackImageUploadManager.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.SettingsManagement;
using OpenstackClient.Interfaces;

namespace Daldario.Viis.Hypervisors.OpenStack.Deployment
{
	public class OpenStackDeleteImageStep : IDeployStep
	{
		private readonly IProjectClient _projectClient;

		private readonly OpenStackImageUploadManager _openStackImageUploadManager;

		public string Name => "OpenStackDeleteImageStep";

		/// <summary>
		/// Failures are reported as warnings; the deployment token schedules this step last, after
		/// the SVM has already been validated.
		/// </summary>
		public bool TreatErrorAsWarning => true;

		public OpenStackDeleteImageStep(IProjectClient projectClient, OpenStackImageUploadManager openStackImageUploadManager)
		{
			_projectClient = projectClient;
			_openStackImageUploadManager = openStackImageUploadManager;
		}

		public IJob Run(ISettingsProvider settingsProvider)
		{
			return _openStackImageUploadManager.DeleteImage(settingsProvider, _projectClient);
		}
	}
}
