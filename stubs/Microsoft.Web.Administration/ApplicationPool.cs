// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which is not served here and needs IIS.
// It keeps IIS's configuration in the applicationHost.config file named by IIS_APPLICATIONHOST_CONFIG.
// State is run-time state: Started when loaded (Stopped where autoStart="false"), switched by Start() and Stop();
// as in IIS, stopping a pool that is already stopped throws.
using System;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ApplicationPool : ConfigurationElement
    {
        internal ApplicationPool(XElement element) : base(element)
        {
            State = (string)this["autoStart"] == "false" ? ObjectState.Stopped : ObjectState.Started;
        }

        public string Name => (string)this["name"];

        public ObjectState State { get; private set; }

        /// <summary>
        /// Only flips State here; IIS starts the pool.
        /// </summary>
        public ObjectState Start()
        {
            return State = ObjectState.Started;
        }

        public ObjectState Stop()
        {
            if (State == ObjectState.Stopped)
                throw new InvalidOperationException($"The application pool {Name} is already stopped.");
            return State = ObjectState.Stopped;
        }
    }
}
