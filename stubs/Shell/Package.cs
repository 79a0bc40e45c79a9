// Stand-in for the Visual Studio shell: the package base classes that Visual Studio itself
// provides. Visual Studio sites a package with its service provider, then initializes it.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;

namespace Microsoft.VisualStudio.Shell
{
    public abstract class Package : IDisposable
    {
        private static IServiceProvider globalProvider;
        private IServiceProvider site;
        private readonly Dictionary<Type, DialogPage> pages = new Dictionary<Type, DialogPage>();

        /// <summary>
        /// A service of the provider that sited the first package, as Visual Studio's global
        /// service provider answers it.
        /// </summary>
        public static object GetGlobalService(Type serviceType)
        {
            return globalProvider?.GetService(serviceType);
        }

        /// <summary>
        /// Called by the host before initialization; the first site becomes the global provider.
        /// </summary>
        public int SetSite(IServiceProvider serviceProvider)
        {
            site = serviceProvider;
            if (globalProvider == null)
            {
                globalProvider = serviceProvider;
            }
            return 0;
        }

        protected virtual object GetService(Type serviceType)
        {
            return site?.GetService(serviceType);
        }

        /// <summary>
        /// The registry key under which this package keeps its settings.
        /// </summary>
        public string UserRegistryRoot
        {
            get
            {
                var root = (DefaultRegistryRootAttribute)Attribute.GetCustomAttribute(GetType(), typeof(DefaultRegistryRootAttribute));
                return root?.Root ?? "Software";
            }
        }

        /// <summary>
        /// Creates the page once per package, loads its saved settings and hands the same
        /// instance back on every call.
        /// </summary>
        protected DialogPage GetDialogPage(Type dialogPageType)
        {
            if (!pages.TryGetValue(dialogPageType, out DialogPage page))
            {
                page = (DialogPage)Activator.CreateInstance(dialogPageType);
                page.RegistryRoot = UserRegistryRoot;
                page.LoadSettingsFromStorage();
                pages[dialogPageType] = page;
            }
            return page;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public abstract class AsyncPackage : Package
    {
        private static JoinableTaskContext context;

        protected AsyncPackage()
        {
            // The thread that creates the first package is the host's main thread.
            if (context == null)
            {
                // The stand-in plays Visual Studio's part, which owns the one context.
#pragma warning disable VSSDK005
                context = new JoinableTaskContext(Thread.CurrentThread, SynchronizationContext.Current);
#pragma warning restore VSSDK005
            }
            JoinableTaskFactory = context.Factory;
        }

        public JoinableTaskFactory JoinableTaskFactory { get; private set; }

        /// <summary>
        /// The host's call after siting: runs the package's initialization.
        /// </summary>
        public Task LoadAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            return InitializeAsync(cancellationToken, progress);
        }

        protected virtual Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            return Task.CompletedTask;
        }

        public Task<object> GetServiceAsync(Type serviceType)
        {
            return Task.FromResult(GetService(serviceType));
        }
    }
}
