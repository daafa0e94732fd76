/*
 * Registers the Create DataApi form with the forms layer as fixed metadata. The metadata holds the
 * form's unique key, the entity type the form produces, the script URL the client loads, and the
 * JavaScript object name it uses to render the form.
 */
using System.Collections.Generic;
using Ellano.Platform.DataSources.Resources;
using Ellano.Platform.Forms.Providers;
using Ellano.Platform.Keys;

namespace Ellano.Platform.DataSources.Providers.FormProviders
{
    public class CreateDataApiFormProvider : IForm
    {
        public string Assembly
        {
            get { return "Ellano.Platform.FormProviders.CreateDataApiFormProvider,Ellano.Platform.FormProviders"; }
        }

        public string FormName { get { return "Create DataApi"; } }

        public UniqueKey UniqueKey { get { return Resources.Forms.CreateDataApi; } }

        /// <summary>
        /// Full type name of the entity the form edits, held as a plain string rather than a type
        /// reference.
        /// </summary>
        public string DocTypeUniqueKey { get { return "Ellano.Platform.DataSources.Entities.DataApiEntity"; } }

        public string DefaultJsUrl { get { return "platform/dataapis/components/apibuilder.js"; } }

        public string FormJsVariableName { get { return "Ellano.Platform.DataApis.Components.ApiBuilder"; } }

        public List<Section> Sections { get { return _GetSections(); } }

        private List<Section> _GetSections()
        {
            return null;
        }

        
    }
}
