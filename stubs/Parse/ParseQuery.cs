// Stand-in for the Parse SDK (Parse.Unity, namespace Parse): ParseQuery<T>. The game only fetches
// one object by its id (GetAsync); an unknown id faults with "Object not found.".
using System.Threading.Tasks;
using Parse.Server;

namespace Parse
{
    public class ParseQuery<T> where T : ParseObject
    {
        public ParseQuery(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }

        public Task<T> GetAsync(string objectId)
        {
            return ParseClient.Run(token => (T)ParseCodec.Decode(LocalServer.GetObject(ClassName, objectId, token)));
        }
    }
}
