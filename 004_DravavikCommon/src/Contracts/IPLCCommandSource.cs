using System;
using Dravavik.Common.Models.PLC.Commands;

namespace Dravavik.Common.Contracts
{
    /// <summary>
    /// For Automation Instruction commands based off a <see cref="IObservable{T}"/>
    /// </summary>
    public interface IPLCCommandSource
    {
        /// <summary>
        /// Creates an observable stream of <see cref="IObservable{T}"/>
        /// </summary>
        /// <typeparam name="T">The type of command based on <see cref="BaseCommand"/> class.</typeparam>
        /// <param name="sampling">The frequency in milliseconds. Default is <c>200</c></param>
        /// <returns>An an observable stream of type <see cref="IObservable{T}"/></returns>
        IObservable<T> GetCommandStream<T>(int sampling = 200) where T : BaseCommand;
    }
}
