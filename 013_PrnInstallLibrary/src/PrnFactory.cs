using Evritro.Mps.SecurePullPrint.Interfaces;
using Newtonsoft.Json;
using System.IO;
using System.Linq;

namespace PrnInstallLibrary
{
    /// <summary>
    /// PrnFactory creates instances of <see cref="Queue"/> and <see cref="Driver"/>
    /// </summary>
    public class PrnFactory : IPrnFactory
    {
        // ctor
        public PrnFactory()
        {
            // The OS check runs at construction, so an unsupported system fails here before any
            // factory method can be called.
            Helper.SupportedOsCheck(false);
        }

        /// <summary>
        /// Create a <see cref="Queue"/> instance from a configuration file
        /// </summary>
        /// <param name="queueName">The name of the queue</param>
        /// <param name="configPath">Path to a configuration file for creating the <see cref="Queue"/></param>
        /// <returns>An instance of a <see cref="Queue"/> created from a configuration file</returns>
        public Queue FromConfigPath(string queueName, string configPath)
        {
            return Queue.CreateFromConfig(queueName, configPath);
        }

        /// <summary>
        /// Create a default <see cref="Queue"/> instance 
        /// </summary>
        /// <param name="queueName">The name of the queue</param>
        /// <param name="portSpec">A specification of the port for the <see cref="Queue"/></param>
        /// <param name="driverName">The name of the <see cref="Driver"/></param>
        /// <returns>A default <see cref="Queue"/> instance</returns>
        public Queue CreateDefaultQueue(string queueName, PortSpec portSpec, string driverName)
        {
            return Queue.CreateDefault(queueName, portSpec, driverName);
        }

        /// <summary>
        /// Create a <see cref="Driver"/> instance from a configuration file
        /// </summary>
        /// <param name="configPath">Path to a configuration file for creating the <see cref="Driver"/></param>
        /// <returns>An instance of a <see cref="Driver"/> created from a configuration file</returns>
        public Driver FromConfigPath(string configPath)
        {
            // The Driver comes only from the manifest JSON and is not checked against the
            // installed system. A JSON "null" yields null.
            return JsonConvert.DeserializeObject<Driver>(File.ReadAllText(configPath));
        }

        /// <summary>
        /// Create a <see cref="Driver"/> instance from the computer's installed drivers
        /// </summary>
        /// <param name="driverName">The name of the <see cref="Driver"/></param>
        /// <returns>An instance of a <see cref="Driver"/> created from the computer's installed drivers</returns>
        public Driver FromSystemInstalledDrivers(string driverName)
        {
            // Only drivers that pass the blacklist and support filters can be found. Returns null
            // when no name matches, ignoring case. Each call reads or creates the blacklist file.
            return Driver.GetDrivers().FirstOrDefault(d => d.CaseInsensitiveNameIs(driverName));
        }

        /// <summary>
        /// Create a <see cref="Queue"/> instance from the computer's installed queues
        /// </summary>
        /// <param name="queueName">The name of the <see cref="Queue"/></param>
        /// <returns>An instance of a <see cref="Queue"/> created from the computer's installed queues</returns>
        public Queue FromSystemInstalledQueues(string queueName)
        {
            return Queue.FromSystemInstalledQueues(queueName);
        }
    }
}
