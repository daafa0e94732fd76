// Stand-in for the platform's Forms module (forms, doc types), which this back end doesn't hold: not the real module.
// Forms, doc types and doc properties are rows of the tables in stubs/Platform/platform.sql; SaveDynForm writes the
// form's data row into the form's table.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using Ellano.Data.Expressions;
using Ellano.Data.Sql;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Attributes;
using Ellano.Platform.Forms.Infos;
using Ellano.Platform.Forms.Providers;
using Ellano.Platform.Keys;
using Ellano.Platform.Managers;

namespace Ellano.Platform.Forms.Providers
{
    public interface IForm
    {
        string FormName { get; }
        UniqueKey UniqueKey { get; }
        string DocTypeUniqueKey { get; }
    }

    public class Section
    {
        public string SectionName { get; set; }
    }

    public class FormExport
    {
        public string FormName { get; set; }
        public string FormUniqueId { get; set; }
        public string TableName { get; set; }
        public string PrimaryKeyColumn { get; set; }
    }
}

namespace Ellano.Platform.Forms.Infos
{
    public class Form : IInfo
    {
        public enum Property { FormId, FormUniqueId }

        public long FormId { get; set; }
        public string FormName { get; set; }
        public string FormUniqueId { get; set; }
        public string TableName { get; set; }
        public string PrimaryKeyColumn { get; set; }

        public Select GetQuery()
        {
            return new Select("EllanoForms_Forms").Columns("FormId", "FormName", "FormUniqueId", "TableName", "PrimaryKeyColumn");
        }
    }

    public class DocProperty : IInfo
    {
        public enum Property { DocPropertyId }

        public long DocPropertyId { get; set; }
        public long DocTypeId { get; set; }
        public string DocPropertyName { get; set; }
        public string PropTableName { get; set; }

        public Select GetQuery()
        {
            return new Select("EllanoForms_DocProperties p join EllanoForms_DocTypes d on d.DocTypeId = p.DocTypeId")
                .Columns("p.DocPropertyId", "p.DocTypeId", "p.DocPropertyName", "d.TableName as PropTableName");
        }
    }

    class FormEntity : BaseEntity, IEntity<long>
    {
        public long __Id { get; set; }
        public string FormName { get; set; }
        public string FormUniqueId { get; set; }
        public string TableName { get; set; }
        public string PrimaryKeyColumn { get; set; }
        public string __TableName => "EllanoForms_Forms";
        public string __PkColumn => "FormId";
    }
}

namespace Ellano.Platform.Forms.Managers
{
    public interface IFormManager
    {
        SelectResponse<Form> GetForm(SelectRequest request, long formId);
        SelectResponse<Form> GetForm(SelectRequest request, string formUniqueId);
        ActionResponse<Form> ImportForm(ActionRequest request, FormExport form, bool isDuplicate, bool overwrite);
        FormExport ExportForm(SelectRequest request, long installedAppId, string installedAppUniqueId, long formId);
        ActionResponse<long> SaveDynForm(ActionRequest request, long FormId, ExpandoObject data);
    }

    public interface IDocTypeManager
    {
        SelectResponse<DocProperty> GetProperty(SelectRequest request, long docPropertyId);
        SelectResponse<DocProperty> GetDocPropertybyId(SelectRequest request, long docPropertyId);
    }

    public class FormManager : BaseManager, IFormManager, IManager
    {
        public SelectResponse<Form> GetForm(SelectRequest request, long formId)
        {
            request.Filter(Exp.Eq(Form.Property.FormId.ToString(), formId));
            return GetSingle<Form>(request);
        }

        public SelectResponse<Form> GetForm(SelectRequest request, string formUniqueId)
        {
            request.Filter(Exp.Eq(Form.Property.FormUniqueId.ToString(), formUniqueId));
            return GetSingle<Form>(request);
        }

        public ActionResponse<Form> ImportForm(ActionRequest request, FormExport form, bool isDuplicate, bool overwrite)
        {
            var saved = _repository.Save(request, new FormEntity
            {
                __IsNewEntity = true, FormName = form.FormName, TableName = form.TableName, PrimaryKeyColumn = form.PrimaryKeyColumn,
                FormUniqueId = isDuplicate ? form.FormUniqueId + "_duplicate" : form.FormUniqueId
            });
            if (saved.Status != ResponseStatus.Success)
                return ActionResponse<Form>.CreateErrorResponse(saved.Code, new List<string> { saved.Message });
            return ActionResponse<Form>.CreateSuccessResponse("Form imported", GetForm(SelectRequest.FromRequest(request), saved.Result.__Id).Result);
        }

        public FormExport ExportForm(SelectRequest request, long installedAppId, string installedAppUniqueId, long formId)
        {
            var form = GetForm(request, formId).Result;
            return form == null ? null : new FormExport { FormName = form.FormName, FormUniqueId = form.FormUniqueId, TableName = form.TableName, PrimaryKeyColumn = form.PrimaryKeyColumn };
        }

        [ActionMethod(ApiName = "Save Dyn Form", PackageName = "ellano", AppName = "platform", ModuleName = "forms", MethodName = "savedynform",
            Description = "To save a form's data row", UniqueName = "ellano_platform_forms_savedynform", HasIdValue = true, EnableLog = true)]
        public ActionResponse<long> SaveDynForm(ActionRequest request, long FormId, ExpandoObject data)
        {
            var form = GetForm(SelectRequest.FromRequest(request), FormId).Result;
            if (form == null)
                return ActionResponse<long>.CreateErrorResponse("404", "Form Not Found");
            var values = ((IDictionary<string, object>)data).ToDictionary(v => v.Key, v => StubValues.Plain(v.Value));
            object id;
            values.TryGetValue(form.PrimaryKeyColumn, out id);
            values.Remove(form.PrimaryKeyColumn);
            if (id != null && Convert.ToInt64(id) != 0)
            {
                _repository.Update(request, form.TableName, form.PrimaryKeyColumn, id, values);
                return ActionResponse<long>.CreateSuccessResponse("Form data saved", Convert.ToInt64(id));
            }
            return ActionResponse<long>.CreateSuccessResponse("Form data saved", _repository.Insert(request, form.TableName, form.PrimaryKeyColumn, values));
        }
    }

    class DocTypeManager : BaseManager, IDocTypeManager
    {
        public SelectResponse<DocProperty> GetProperty(SelectRequest request, long docPropertyId)
        {
            request.Filter(Exp.Eq(DocProperty.Property.DocPropertyId.ToString(), docPropertyId));
            return GetSingle<DocProperty>(request);
        }

        public SelectResponse<DocProperty> GetDocPropertybyId(SelectRequest request, long docPropertyId)
        {
            return GetProperty(request, docPropertyId);
        }
    }
}

namespace Ellano.Platform
{
    static class StubValues
    {
        public static object Plain(object value)
        {
            if (!(value is JsonElement element))
                return value;
            switch (element.ValueKind)
            {
                case JsonValueKind.Number: return element.TryGetInt64(out var number) ? number : element.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Null: return null;
                case JsonValueKind.String: return element.GetString();
                default: return element.GetRawText();
            }
        }
    }
}
