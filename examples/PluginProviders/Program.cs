/*
 * Finds every concrete class that implements each plug-in provider interface in the loaded
 * assemblies, creates one instance of each, and writes what it exposes to the console. Main
 * handles app, report, form, detail widget and data list providers in that order. Load does the
 * discovery through ReflectionHelper and returns instances sorted by type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellano.Core.Helpers;
using Ellano.Platform.Analytics.Providers;
using Ellano.Platform.Apps.Providers;
using Ellano.Platform.DataSources.Providers;
using Ellano.Platform.Forms.Providers;
using Ellano.Platform.Navigation.Providers;

// Does the platform's part for the plug-in providers: loads each one as the platform would and prints what it gives.
public static class PluginProviders
{
    public static void Main()
    {
        foreach (var app in Load<IAppProvider>())
        {
            Console.WriteLine("App " + app.FriendlyName + " [" + app.UniqueId + "]");
            foreach (var permission in app.GetAppPermissions())
                Console.WriteLine("  permission " + permission.SettingName + " [" + permission.SystemName + "]");
            // Apps that also implement IAppConfiguration list their settings. For any other app,
            // the cast gives null and the empty list makes the loop run zero times.
            foreach (var configuration in (app as IAppConfiguration)?.GetAppConfigurations() ?? new List<AppConfiguration>())
                Console.WriteLine("  setting " + configuration.SettingName + " (" + configuration.SettingUrlType + ")");
            // A null portlet list is replaced by an empty one in the same way.
            foreach (var widget in app.GetPortletWidgets() ?? new List<PortletWidget>())
                Console.WriteLine("  portlet " + widget.PortletName + " [" + widget.WidgetUniqueId + "]");
        }
        foreach (var report in Load<IReportProvider>())
            Console.WriteLine("Report " + report.ReportName + " [" + report.UniqueKey + "] on " + report.DataListUniqueKey + ": "
                + string.Join(", ", report.ReportColumns.Select(c => c.ReportColumnName)));
        foreach (var form in Load<IForm>())
            Console.WriteLine("Form " + form.FormName + " [" + form.UniqueKey + "] for " + form.DocTypeUniqueKey);
        foreach (var widget in Load<IDetailWidgetProvider>())
            Console.WriteLine("Widget " + widget.Title + " [" + widget.UniqueKey + "]: " + string.Join(", ", widget.DetailWidgetProperties().Select(p => p.Label + "=" + p.Value)));
        foreach (var list in Load<IDataListProvider>())
            Console.WriteLine("DataList " + list.DataListName + " [" + list.UniqueKey + "] " + list.QueryType + " from " + list.DataSource + ": "
                + string.Join(", ", list.DataListColumns.Select(c => c.ColumnName)));
    }

    private static IEnumerable<T> Load<T>()
    {
        // Types are sorted by simple name, so output order does not depend on the order in which
        // assemblies were loaded. Passing true to CreateInstance also reaches non-public
        // parameterless constructors. Instances are created one by one as the caller enumerates.
        return new ReflectionHelper().FindClassesOfType<T>(true).OrderBy(t => t.Name).Select(t => (T)Activator.CreateInstance(t, true));
    }
}
