/*
 * Abstracts SQL access: callers pass SQL text and an optional parameter object, and get back one
 * row, many rows, an affected count or a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LuggageBox.BasicStructure.DataAccess.Controller
{
    public interface ISqLiteRepository
    {
        Task ValidateDb();

        Task<TModel> GetOneAsync<TModel>(string query, object parameters = null);
        Task<IEnumerable<TModel>> GetManyAsync<TModel>(string query, object parameters = null);
        Task<int> ExecuteNonQueryAsync(string query, object parameters = null);
        Task<bool> ExecuteNonQueryBoolAsync(string query, object parameters = null);
    }
}
