using System;

namespace WelroRa.URIResource
{
    public class URIException
    {
        /// <summary>
        /// Exception getting detail message
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string DetailMessage(Exception ex)
        {
            string descript = ex.Message;

            for (Exception exp = ex.InnerException; exp != null; exp = exp.InnerException)
            {
                descript += exp.Message;
            }

            return descript;
        }
    }
}
