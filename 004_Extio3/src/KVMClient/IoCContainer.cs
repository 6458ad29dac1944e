using System;
using Autofac;

namespace KVMClient
{
    /// <summary>
    /// Container to manage the IoC container instance
    /// </summary>
    internal static class IoCContainer
    {
        /// <summary>
        /// Gets the contained <see cref="IContainer"/> object
        /// </summary>
        public static IContainer Instance { get; private set; }

        /// <summary>
        /// Instantiates a new instance in <see cref="IoCContainer.Instance"/>
        /// </summary>
        /// <param name="container">The new container.</param>
        public static void Initialize(IContainer container)
        {
            // Initialisation is allowed once per lifetime; Dispose must run before a new container
            // can be assigned.
            if (Instance != default(IContainer))
            {
                throw new InvalidOperationException("Assigning an IoCContainer instance when an instance is already assigned isn't allowed.");
            }

            Instance = container;
        }

        /// <summary>
        /// Removes the existing <see cref="IoCContainer.Instance" />.
        /// </summary>
        public static void Dispose()
        {
            // Clearing Instance after disposal lets Initialize be called again. Calling this twice
            // is harmless.
            Instance?.Dispose();
            Instance = null;
        }
    }
}
