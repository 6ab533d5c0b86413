namespace WelroRa.URIResource
{
    /// <summary>
    /// JSON值的容器, as JsonMapper fills it while it reads a JSON text
    /// </summary>
    public interface IJsonWrapper
    {
        void SetString(string val);
        void SetInt(int val);
        void SetLong(long val);
        void SetDouble(double val);
        void SetBoolean(bool val);
        void SetJsonType(JsonType type);
        /// <summary>
        /// Appends an element to an array; null stands for a JSON null.
        /// </summary>
        void Add(IJsonWrapper value);
    }
}
