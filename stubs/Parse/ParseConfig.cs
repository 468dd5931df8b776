// Stand-in for the Parse SDK (Parse.Unity, namespace Parse): ParseConfig, the remote settings the
// server stand-in reads from its content file ("config" of content.json).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Parse.Server;

namespace Parse
{
    public class ParseConfig
    {
        private readonly IDictionary<string, object> properties;

        private ParseConfig(IDictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public static Task<ParseConfig> GetAsync()
        {
            return ParseClient.Run(token =>
            {
                JObject answer = LocalServer.GetConfig();
                var values = ParseCodec.Decode(answer["params"]) as IDictionary<string, object>;
                return new ParseConfig(values ?? new Dictionary<string, object>());
            });
        }

        public bool TryGetValue<T>(string key, out T result)
        {
            return ParseCodec.TryGetValue(properties, key, out result);
        }
    }
}
