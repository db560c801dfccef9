namespace Daldario.Viis.Infrastructures.Dto.Settings
{
    /// <summary>
    /// Базовый класс для данных развертывания ВМ
    /// </summary>
    public abstract class DeploymentSettingsBase
    {
    }
}
