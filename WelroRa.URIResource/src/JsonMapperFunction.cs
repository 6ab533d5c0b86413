namespace WelroRa.URIResource
{
    /// <summary>
    /// JsonMapper.ConvertToJsonDataUsingFunction calls it with each item of a list and the JsonData
    /// object that stands for the item
    /// </summary>
    public delegate void JsonMapperFunction<T>(T item, JsonData data);
}
