// Stand-in for the Parse SDK (Parse.Unity, namespace Parse): ParseCloud, the call of a cloud code
// function. The parameters go to the server stand-in as JSON and the answer comes back decoded
// as the SDK decodes it, then converted to T.
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse.Server;

namespace Parse
{
    public static class ParseCloud
    {
        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            var body = ParseCodec.EncodeDictionary(parameters);
            return ParseClient.Run(token =>
            {
                object result = ParseCodec.Decode(LocalServer.CallFunction(name, body, token));
                ParseUser user = result as ParseUser;
                if (user != null)
                    ParseUser.RefreshCurrentFrom(user);
                return ParseCodec.ConvertTo<T>(result);
            });
        }
    }
}
