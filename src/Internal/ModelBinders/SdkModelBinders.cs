/*
 * The comma-delimited binder that controllers name by the engine SDK's namespace: the site's own
 * binder, under that name.
 */
namespace Act.SDK.Mapping.ModelBinders
{
    public class CommaDelimitedModelBinder : act.web.api.Internal.ModelBinders.CommaDelimitedModelBinder
    {
    }
}
