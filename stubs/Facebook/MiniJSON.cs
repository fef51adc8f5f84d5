// Stand-in for the MiniJSON copy shipped in the Facebook SDK: the same as Infinario.MiniJSON.Json,
// whose code it uses.
namespace Facebook.MiniJSON {
    public static class Json {
        public static object Deserialize(string json) {
            return Infinario.MiniJSON.Json.Deserialize(json);
        }

        public static string Serialize(object obj) {
            return Infinario.MiniJSON.Json.Serialize(obj);
        }
    }
}
