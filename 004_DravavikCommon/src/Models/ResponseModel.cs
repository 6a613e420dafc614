/*
 * Pairs a result of reference type T with an error of type K, where K must be ErrorModel or derive
 * from it.
 */
using Dravavik.Common.Models.App;

namespace Dravavik.Common.Models
{
    public class ResponseModel<T, K> where T : class where K : ErrorModel
    {
        public T Result { get; set; }
        public K Error { get; set; }
    }
}
