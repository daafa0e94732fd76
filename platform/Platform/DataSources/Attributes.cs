/*
 * Method attributes that carry package, app, module and method names, the same four parts as the
 * /api route, plus description, unique name, id and logging flags and up to eight parameter names.
 * The three concrete kinds add no members and differ only by type.
 */
namespace Ellano.Platform.DataSources.Attributes
{
    using System;

    /// <summary>
    /// AttributeUsage is itself inherited, so the three subclasses may also be placed only on
    /// methods.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public abstract class DataMethodAttribute : Attribute
    {
        public string ApiName { get; set; }
        public string PackageName { get; set; }
        public string AppName { get; set; }
        public string ModuleName { get; set; }
        public string MethodName { get; set; }
        public string Description { get; set; }
        public string UniqueName { get; set; }
        public bool HasIdValue { get; set; }
        public bool EnableLog { get; set; }
        public string ParamName1 { get; set; }
        public string ParamName2 { get; set; }
        public string ParamName3 { get; set; }
        public string ParamName4 { get; set; }
        public string ParamName5 { get; set; }
        public string ParamName6 { get; set; }
        public string ParamName7 { get; set; }
        public string ParamName8 { get; set; }
    }

    public class SelectMethodAttribute : DataMethodAttribute
    {
    }

    public class ActionMethodAttribute : DataMethodAttribute
    {
    }

    public class DeleteMethodAttribute : DataMethodAttribute
    {
    }
}
