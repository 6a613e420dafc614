/*
 * Holds a context string that can be read and replaced.
 */
namespace Dravavik.Common.UI.Contracts;

public interface IFVContextInterceptor
    {
        string Context { get; set; }
    } 
