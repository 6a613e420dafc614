using System.Threading.Tasks;
using Dravavik.Common.Contracts;

namespace Dravavik.Configuration.Contracts
{
    /// <summary>
    /// This interface contains methods to configure the User Manager.
    /// </summary>
    public interface IUserManager : IChangeNotifier
    {
        /// <summary>
        /// suppressSpinner lets a caller save without showing the busy indicator, for example while
        /// saving from another flow.
        /// </summary>
        Task Save(bool suppressSpinner);

        /// <summary>
        /// Drops unsaved edits; suppressSpinner has the same meaning as in Save.
        /// </summary>
        void Reset(bool suppressSpinner);
    }
}
