/*
 * Registers the Create DataList form as fixed metadata. It pairs the form's resource key and the
 * DataListEntity type name with the data list builder script URL and the JavaScript object name
 * the client uses.
 */
using System.Collections.Generic;
using Ellano.Platform.DataSources.Resources;
using Ellano.Platform.Forms.Providers;
using Ellano.Platform.Keys;

namespace Ellano.Platform.DataSources.Providers.FormProviders
{
    /// <summary>
    /// No access modifier is given, so the class is internal to its assembly, while
    /// CreateDataApiFormProvider is public.
    /// </summary>
    class CreateDataListFormProvider : IForm
    {
        public string Assembly
        {
            get { return "Ellano.Platform.DataSources.Providers.FormProviders.CreateDataListFormProvider,Ellano.Platform.DataSources"; }
        }

        public string FormName { get { return "Create DataList"; } }

        public UniqueKey UniqueKey { get { return Resources.Forms.CreateDataList; } }

        public string DocTypeUniqueKey { get { return "Ellano.Platform.DataSources.Entities.DataListEntity"; } }

        public string DefaultJsUrl { get { return "platform/datasources/components/datalistbuilder/datalistbuilder.js"; } }

        public string FormJsVariableName { get { return "Ellano.Platform.DataSources.Components.DatalistBuilder"; } }

        public List<Section> Sections { get { return _GetSections(); } }

        private List<Section> _GetSections()
        {
            return null;
        }
        
    }
}
