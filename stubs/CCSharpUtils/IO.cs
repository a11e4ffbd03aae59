// Stand-in for the maker's CCSharpUtils library (CCSharpUtils.IO): JSON files read and written
// through Newtonsoft.Json.
using Newtonsoft.Json;
using System.IO;

namespace CCSharpUtils.IO
{
    public interface IFileStream<T>
    {
        T ReadFile(string path);

        void WriteFile(T content, string path, bool indented = false);
    }

    public class JsonFileStream<T> : IFileStream<T>
    {
        public T ReadFile(string path)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        /// <summary>
        /// Replaces the file, creating its folder first.
        /// </summary>
        public void WriteFile(T content, string path, bool indented = false)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonConvert.SerializeObject(content, indented ? Formatting.Indented : Formatting.None));
        }
    }
}
