// Stand-in for the Visual Studio shell's registration attributes: they only carry their values,
// which Visual Studio's installer would write into its registry.
using System;

namespace Microsoft.VisualStudio.Shell
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultRegistryRootAttribute : Attribute
    {
        public DefaultRegistryRootAttribute(string root) { Root = root; }
        public string Root { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProvideAutomationObjectAttribute : Attribute
    {
        public ProvideAutomationObjectAttribute(string objectName) { ObjectName = objectName; }
        public string ObjectName { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideMenuResourceAttribute : Attribute
    {
        public ProvideMenuResourceAttribute(string resourceId, int version) { ResourceID = resourceId; Version = version; }
        public string ResourceID { get; }
        public int Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PackageRegistrationAttribute : Attribute
    {
        public bool UseManagedResourcesOnly { get; set; }
        public bool AllowsBackgroundLoading { get; set; }
    }

    [Flags]
    public enum PackageAutoLoadFlags
    {
        None = 0,
        SkipWhenUIContextRulesActive = 1,
        BackgroundLoad = 2,
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideAutoLoadAttribute : Attribute
    {
        public ProvideAutoLoadAttribute(string cmdUIContextGuid, PackageAutoLoadFlags flags) { LoadGuid = new Guid(cmdUIContextGuid); Flags = flags; }
        public Guid LoadGuid { get; }
        public PackageAutoLoadFlags Flags { get; }
    }
}

namespace Microsoft.VisualStudio.ProjectSystem
{
    /// <summary>
    /// Stand-in for the project system's exception that a rule storage throws when it cannot read
    /// a property.
    /// </summary>
    public class ProjectException : Exception
    {
        public ProjectException(string message) : base(message) { }
    }
}
