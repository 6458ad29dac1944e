/*
 * Shares one static Autofac builder, plus a Container that stays null until it is set.
 */
using Autofac;

namespace AppCommon
{
    public static class IoCContainer
    {
        static ContainerBuilder builder = new ContainerBuilder();

        public static ContainerBuilder Builder { get { return builder; } }

        public static IContainer Container { get; set; }
    }
}
