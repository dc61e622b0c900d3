using System.Web.Script.Serialization;

namespace Common
{
    /// <summary>
    /// JSON与对象互转
    /// </summary>
    public static class JsonToDictionary
    {
        private static JavaScriptSerializer NewSerializer()
        {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        }

        public static string ObjectToJSON(object obj)
        {
            return NewSerializer().Serialize(obj);
        }

        public static T JSONToObject<T>(string json)
        {
            return NewSerializer().Deserialize<T>(json);
        }
    }
}
