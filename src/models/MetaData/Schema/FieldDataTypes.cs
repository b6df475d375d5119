namespace act.web.api.models.MetaData.Schema
{
    /// <summary>
    /// Kinds of field. The names of the engine's field data types, for the column types the schema
    /// reports, and the kinds that a request may ask for besides them.
    /// </summary>
    public enum FieldDataTypes
    {
        String,
        Memo,
        Int,
        Decimal,
        Money,
        Bit,
        Date,
        DateTime,
        DateTimeOffset,
        DateTimeOffsetMDYTZ,
        Time,
        TimeStamp,
        Lookup,
        MemberCustomPicklistLookup,
        PhoneNumber,
        Url,
        Image,
        Picture,
        Twitter,
        Guid,
        PickListString,
        PickListNumber,
        Calculated,
        Phone,
        Address
    }
}
