using Act.SDK.Mapping;

namespace act.web.api.models.MetaData.TypeCodes
{
    /// <summary>A history type: its number and name.</summary>
    [MapHint]
    public class HistoryType
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
