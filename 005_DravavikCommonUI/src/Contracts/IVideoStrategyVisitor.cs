using System;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Contracts
{
    /// <summary>
    /// Сервис выбора видео
    /// </summary>
    public interface IVideoStrategyVisitor : IDisposable
    {
        /// <summary>
        /// Инициализация стратегии работы с видео ресурсом
        /// </summary>
        /// <param name="videoResourceVm">Видео ресурс</param>
        void AcceptHost(VideoResourceVm videoResourceVm, ISystemLogger logger = null);

        /// <summary>
        /// Получить стратегию 
        /// </summary>
        Helpers.ResourceVmVisitor.StrategyModel GetStrategy();
    }
}
