namespace Dravavik.Common.Contracts
{
    /// <summary>
    /// A wrapper for all supported logging
    /// </summary>
    public interface ISystemLogger
    {
        /// <summary>
        /// Messages go to the configured log backend at the matching level.
        /// </summary>
        void Info(string message);
        void Debug(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception e);        
    }
}
