/*
 * Implements the configuration API contract around a web API client that the constructor receives
 * by injection and keeps in a readonly field.
 */
using System.Reactive.Subjects;
using System.Text.Json;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Configuration.Contracts;
using ClosedXML.Excel;
using System.Net.Http;


namespace Dravavik.Configuration.Services;

public class ConfigApiService : IConfigApiService
{
    private readonly IWebApiClient _webApiClient;

    public ConfigApiService(IWebApiClient webApiClient)
    {
        _webApiClient = webApiClient;
    }

    public void ClearResources()
    {
    }
}
