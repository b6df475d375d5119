namespace act.web.api.models.Lists
{
    /// <summary>
    /// The kind of data of a criteria column. The values follow the engine's own kinds, which are
    /// cast to these by number.
    /// </summary>
    public enum DomainEnum
    {
        Text,
        Integer,
        Decimal,
        Float,
        Currency,
        Money,
        Bits,
        Date,
        DateTime
    }
}
