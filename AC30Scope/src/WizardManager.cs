/*
 * Supplies the project archive service factory. It is created on first access and disposed on
 * request when it implements IDisposable.
 */
using Seldelio.DctEthernetComms.Interfaces;
using System;
using System.Windows;

namespace AC30Scope
{
    class WizardManager : IProjectArchiveSvcFactoryProvider
    {
        private IProjectArchiveSvcFactory4 projectArchiveSvcFactory;

        public IProjectArchiveSvcFactory4 ProjectArchiveSvcFactory
        {
            get
            {
                // The factory is created lazily, so none exists until the getter is first read.
                if (projectArchiveSvcFactory == null)
                {
                    projectArchiveSvcFactory = new Seldelio.DctEthernetComms.Factory.ProjectArchiveSvcFactory();
                }

                return projectArchiveSvcFactory;
            }
        }

        public void ProjectArchiveSvcFactoryDispose()
        {
            // A factory that was never read, or one that does not implement IDisposable, is left
            // alone.
            if (projectArchiveSvcFactory is IDisposable)
            {
                ((IDisposable)projectArchiveSvcFactory).Dispose();
            }
        }

    }
}
