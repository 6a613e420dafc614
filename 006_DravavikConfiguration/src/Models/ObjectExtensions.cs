using Newtonsoft.Json;

namespace Dravavik.Configuration.Models
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Copies an object into another type with the same JSON shape (e.g. a saved alarm's OnAction into
        /// the Action that the action items load).
        /// </summary>
        public static T CloneToType<T>(this object source) =>
            JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
    }
}
