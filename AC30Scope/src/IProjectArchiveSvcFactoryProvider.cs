using Seldelio.DctEthernetComms.Interfaces;

namespace AC30Scope
{
    /// <summary>
    /// Hands the view models one service factory and disposes it at the end.
    /// </summary>
    public interface IProjectArchiveSvcFactoryProvider
    {
        /// <summary>
        /// The factory, created on first use.
        /// </summary>
        IProjectArchiveSvcFactory4 ProjectArchiveSvcFactory { get; }

        /// <summary>
        /// Disposes the factory.
        /// </summary>
        void ProjectArchiveSvcFactoryDispose();
    }
}
