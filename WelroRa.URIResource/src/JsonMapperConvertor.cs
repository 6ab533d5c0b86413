namespace WelroRa.URIResource
{
    /// <summary>
    /// 变换器: JsonMapper.ToObject calls it with each top-level element it converts from a list
    /// </summary>
    /// <param name="data">the converted element, which the convertor may change</param>
    public delegate void JsonMapperConvertor(JsonData data);
}
