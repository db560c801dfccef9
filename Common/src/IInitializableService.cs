namespace Common
{
    /// <summary>
    /// A service that the host starts after its construction and stops at shutdown.
    /// </summary>
    public interface IInitializableService
    {
        bool IsInitialized { get; }

        void Initialize();

        void Stop();
    }
}
