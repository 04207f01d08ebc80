/*
 * Finds, by reflection, a concrete class in this assembly that implements ICloudConnectorProvider
 * and keeps one instance of it in a static property. This happens once, in the static constructor,
 * before the class is first used. If no class is found or creating one throws, the outcome is
 * logged and the property stays null.
 */
using System;
using System.Linq;
using ElteLix.SecurePullPrint.Core;

namespace ElteLix.SecurePullPrint.Service
{
    public class CloudConnectorFactory
    {

        static CloudConnectorFactory()
        {
            var type = typeof(CloudConnectorFactory).Assembly.GetTypes()
                .Where(x => x.IsClass && !x.IsAbstract)
                .FirstOrDefault(x => typeof(ICloudConnectorProvider).IsAssignableFrom(x));

            // Without an implementation there is nothing to create, so the property keeps its null
            // default.
            if (type == null)
            {
                Logger.Log("[CloudConnectorFactory.cctor] No ICloudConnectorProvider found in current assembly.");
                return;
            }

            try
            {
                // Creation needs a parameterless constructor. If construction fails, the exception
                // is caught and logged, and the property stays null.
                CloudConnectorProvider = Activator.CreateInstance(type) as ICloudConnectorProvider;

                Logger.Log("[CloudConnectorFactory.cctor] Found and register {0} from current assembly.", type.Name);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "[CloudConnectorFactory.cctor] Exception");
            }
        }

        /// <summary>
        /// Static initializers run before the static constructor body, so this null never
        /// overwrites the discovered provider. The setter lets callers replace it later.
        /// </summary>
        public static ICloudConnectorProvider CloudConnectorProvider { get; set; } = null;
    }
}
