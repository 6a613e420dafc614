/*
 * Update and test payloads for export paths, the email server and the Vas server.
 * ExportNetworkDrivePathUpdate adds Credentials to the base path update. TestEMailModel pairs full
 * server settings with a Mailmessage, so one request carries both.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;

namespace Dravavik.Configuration.Models;

public class ExportDrivePathUpdate
{
    public string DestinationPath { get; set; }

    /// <summary>
    /// ExportType is a raw int, while DriveType and LocationType are written as enum names through
    /// StringEnumConverter.
    /// </summary>
    public int ExportType { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public DriveType DriveType { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public LocationType LocationType { get; set; }
}

public class ExportNetworkDrivePathUpdate : ExportDrivePathUpdate
{
    public Credentials Credentials { get; set; }
}

public class EmailServerSettingUpdateModel
{
    public Credentials Credentials { get; set; }
    public string Host { get; set; }
    public int Port { get; set; }
    public string DefaultSenderAddress { get; set; }
    public bool Secured { get; set; }
}

public class TestEMailModel
{
    public EmailServerSettingUpdateModel EmailServerSettings { get; set; }
    public Mailmessage MailMessage { get; set; }
}


public class Mailmessage
{
    public string Body { get; set; }
    public string From { get; set; }
    public string Subject { get; set; }
    /// <summary>
    /// To is an array, so a message can list several recipients; From is separate from the
    /// settings' DefaultSenderAddress.
    /// </summary>
    public string[] To { get; set; }
}

public class VasServerSettingUpdateModel
{
    public Credentials Credentials { get; set; }
    public VasEndpoint EndPoint { get; set; }
    public bool AutoLogin { get; set; }
}

public class VasEndpoint
{
    public string Host { get; set; }
    public int Port { get; set; }
}
