namespace WelroRa.URIResource
{
    /// <summary>
    /// JsonData中值的类型
    /// </summary>
    public enum JsonType
    {
        /// <summary>
        /// Written as null, the same as a null JsonData.
        /// </summary>
        None,
        Object,
        Array,
        String,
        Int,
        Long,
        Double,
        Boolean
    }
}
