using System.Threading.Tasks;

namespace Talvitec.Common
{
    public interface IRemoteConfigurationService
    {
        /// <summary>
        /// Call this before GetAsync so that reads see the fetched values.
        /// </summary>
        Task FetchAndActivateAsync();
        Task<TInput> GetAsync<TInput>(string key);
    }
}
