using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace MelleVik.Aplicacao.NFSe.EddyData
{
    /// <summary>
    /// Deserializes an EddyData API response into a top-level JSON object.
    /// </summary>
    public static class ObterObjetoJSON
    {
        public static Dictionary<string, object> ObterObjeto(string responseData)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            return serializer.Deserialize<Dictionary<string, object>>(responseData);
        }
    }
}
