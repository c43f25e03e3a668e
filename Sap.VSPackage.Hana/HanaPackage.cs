/*
 * Provides a Visual Studio package. On construction it publishes itself through a static field and
 * adjusts the UI culture. During Initialize it registers a HanaProviderObjectFactory service that
 * is created lazily on first request.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.Win32;

namespace Sap.VSPackage.Hana
{
    [Guid("D61D93BD-6595-4A89-A378-A968CB679373")]

    public class HanaPackage :  Package, IVsPackage
    {
        internal static HanaPackage Package;

        public HanaPackage()
        {
            // Holds whichever instance was constructed most recently, so static callers reach the
            // package without a service lookup.
            Package = this;
            Resource.ChangeCurrentUICulture();
        }

        internal object GetVSService(Type serviceType)
        {
            return base.GetService(serviceType);
        }
        
        /// <summary>
        /// The final true argument promotes the service to the parent container, so it is visible
        /// beyond this package.
        /// </summary>
        protected override void Initialize()
        {
            ((IServiceContainer)this).AddService(typeof(HanaProviderObjectFactory), new ServiceCreatorCallback(CreateService), true);
            base.Initialize();
        }

        /// <summary>
        /// Called by the container the first time the service is requested; returns null for any
        /// other type.
        /// </summary>
        private object CreateService(IServiceContainer container, System.Type serviceType)
        {
            if (serviceType == typeof(HanaProviderObjectFactory))
            {
                return new HanaProviderObjectFactory();
            }

            return null;
        }
    }
}
