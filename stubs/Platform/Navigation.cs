// Stand-in for the platform's Navigation module (the widget plug-in contract), which this back end doesn't hold: not the real module.
using System.Collections.Generic;
using Ellano.Platform.Keys;

namespace Ellano.Platform.Navigation.Enums
{
    public enum SettingUrlType { EllanoPermissions, JSFunction, Form }

    public enum WidgetFormat { Simple }

    public enum WidgetType { Detail }

    public enum ColumnWidth { Full }
}

namespace Ellano.Platform.Navigation.Resources
{
    public static class WidgetLayouts
    {
        public const string Details = "details";
    }

    public static class WidgetKeys
    {
        public const string Details_DoubleColumn = "details_doublecolumn";
    }
}

namespace Ellano.Platform.Navigation.Providers
{
    public abstract class BaseWidgetProvider
    {
    }

    public interface IDetailWidgetProvider
    {
        string Title { get; }
        UniqueKey UniqueKey { get; }
        List<DetailWidgetProperty> DetailWidgetProperties();
    }

    public class DetailWidgetProperty
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public int PropertyIndex { get; set; }
        public string HyperLink { get; set; }
    }
}
