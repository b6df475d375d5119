namespace act.web.api.models.MetaData.TypeCodes
{
    /// <summary>An activity type, named by its number (Id) or by its Name.</summary>
    public class ActivityType
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
