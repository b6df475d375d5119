/*
 * Binds a request value to a string array. A value with a comma after its first character is split
 * on commas, and any other value becomes a one-element array.
 */
using System;
using System.Web.Http.Controllers;
using System.Web.Http.ModelBinding;

namespace act.web.api.Internal.ModelBinders
{
    public class CommaDelimitedModelBinder : IModelBinder
    {
        public bool BindModel(HttpActionContext actionContext, ModelBindingContext bindingContext)
        {
            string modelName = bindingContext.ModelName;

            var val = bindingContext.ValueProvider.GetValue(modelName);

            if (val == null) return false;

            string key = val.AttemptedValue;

            // Because the test is > 0, a leading comma alone does not split: ",a" stays as {",a"},
            // while "a,,b" becomes {"a","","b"}.
            if (key != null && key.IndexOf(",", StringComparison.Ordinal) > 0)
            {
                var stringArr = key.Split(new[] {","}, StringSplitOptions.None);

                bindingContext.Model = stringArr;
            }
            else
            {
                bindingContext.Model = new[] {key};
            }

            return true;
        }
    }
}
