/*
 * Keeps a static, lock-guarded map of LightCore containers keyed by Guid, where the parameterless
 * overloads use one fixed default key, so a container must be Set before Get can return it.
 */
using System;
using System.Collections.Generic;

namespace Evravan.Industrie.LightCore
{
    using global::LightCore;

    public class ContainerProvider
    {
        private static readonly Guid DEFAULT_CONTAINER_GUID = new Guid("{193C7EEB-9D99-42EA-8423-701337C0A744}");
        /// <summary>
        /// Shared across all callers, and each access locks on this dictionary.
        /// </summary>
        private static Dictionary<Guid, IContainer> containers = new Dictionary<Guid, IContainer>();

        public static IContainer Get()
        {
            return Get(DEFAULT_CONTAINER_GUID);
        }

        public static IContainer Get(Guid key)
        {
            lock (containers)
            {
                IContainer result;
                // A missing key throws ArgumentException instead of returning null, including the
                // default key before Set or after Clear.
                if (!containers.TryGetValue(key, out result))
                    throw new ArgumentException();

                return result;
            }
        }

        public static void Set(IContainer container)
        {
            Set(DEFAULT_CONTAINER_GUID, container);
        }

        public static void Set(Guid key, IContainer container)
        {
            lock(containers)
            {
                // Setting an existing key replaces its container rather than throwing.
                containers[key] = container;
            }
        }

        public static void Clear()
        {
            lock (containers)
            {
                containers.Clear();
            }
        }
    }
}
