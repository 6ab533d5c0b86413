namespace WelroRa.URIResource
{
    /// <summary>
    /// JsonReader读取到的记号
    /// </summary>
    public enum JsonToken
    {
        /// <summary>Nothing read yet, or the end of the text.</summary>
        None,
        ObjectStart,
        PropertyName,
        ObjectEnd,
        ArrayStart,
        ArrayEnd,
        Int,
        Long,
        Double,
        String,
        Boolean,
        Null
    }
}
