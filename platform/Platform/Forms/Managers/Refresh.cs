/*
 * Checks that API names are unique across every IManager class found by reflection. Each public
 * method carrying a select or action attribute gets a key made of a prefix, the class's
 * assembly-qualified name and its ApiName without spaces. The first repeated key throws. The keys
 * are dropped afterwards, so the result is either that exception or a success response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Ellano.Dependency;
using Ellano.Platform.Managers;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Attributes;
using Ellano.Core.Helpers;
using Ellano.Platform.DataSources;
using Ellano.Platform.DataSources.Managers;

namespace Ellano.Platform.Forms.Managers
{
    public class Refresh
    {
        ReflectionHelper _reflectionHelper = new ReflectionHelper();

        public ActionResponse RefreshDataApis()
        {
            var items = _reflectionHelper.FindClassesOfType<IManager>(true);

            List<string> keys = new List<string>();

            foreach (var item in items)
            {
                // GetMethods includes public inherited methods, but the key uses the scanned
                // class's name.
                var methods = item.GetMethods();

                foreach (var method in methods)
                {
                    var attributes = method.GetCustomAttributes();
                    var first = attributes.Where(x => x is SelectMethodAttribute).Select(x => x).FirstOrDefault();

                    if (first != null)
                    {
                        var dataOption = first as SelectMethodAttribute;
                        // For type "A.Mgr, A" with ApiName "Get Users", the key is "select_A.Mgr,
                        // A_GetUsers".
                        var finalKey = "select_" + item.AssemblyQualifiedName + "_" + dataOption.ApiName.Replace(" ", "");

                        // Stripping spaces makes "Get Users" and "GetUsers" on one class collide.
                        if (keys.Contains(finalKey))
                        {
                            // The first duplicate aborts the whole scan.
                            throw new Exception($"Duplicate name {finalKey}");
                        }
                        else
                        {
                            keys.Add(finalKey);
                        }
                    }


                    // The different prefixes let one method carry both attributes with the same
                    // ApiName without a clash.
                    first = attributes.Where(x => x is ActionMethodAttribute).Select(x => x).FirstOrDefault();

                    if (first != null)
                    {
                        var dataOption = first as ActionMethodAttribute;
                        var finalKey = "action_" + item.AssemblyQualifiedName + "_" + dataOption.ApiName.Replace(" ", "");

                        if (keys.Contains(finalKey))
                        {
                            throw new Exception($"Duplicate name {finalKey}");
                        }
                        else
                        {
                            keys.Add(finalKey);
                        }
                    }
                }
            }


            var result = ActionResponse.CreateSuccessResponse("Refreshed");

            return result;
        }
    }
}
