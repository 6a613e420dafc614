/*
 * Holds an API response's numeric code and message, with a list of named string arguments.
 */
using System.Collections.Generic;

namespace Dravavik.Configuration.Models;

public class Argument
{
    public string Name { get; set; }

    public string Value { get; set; }
}

public class ApiResponseModel
{
    public int Code { get; set; }

    public string Message { get; set; }

    public List<Argument> Arguments { get; set; }
}
