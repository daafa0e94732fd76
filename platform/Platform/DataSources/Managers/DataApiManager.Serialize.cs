/*
 * Turns an object into a string payload: null gives an empty string, and other values are
 * JSON-serialized with default System.Text.Json options.
 */
using System.Text.Json;
using Ellano.Platform.Managers;

namespace Ellano.Platform.DataSources.Managers
{
    internal partial class DataApiManager : BaseManager, IDataApiManager
    {
        #region private methods
       
        private string _GetSerializedData(object obj)
        {
            string result = "";
            if (obj != null)
            {
                // Strings skip serialization, so abc stays abc instead of becoming the quoted
                // "abc".
                if (obj.GetType() == typeof(string))
                {
                    result = (string)obj;
                }
                else
                {
                    result = JsonSerializer.Serialize(obj);
                }
            }
            return result;
        }
        #endregion
    }
}
