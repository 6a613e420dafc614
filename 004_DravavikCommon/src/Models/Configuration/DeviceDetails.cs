using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Models.Configuration
{
    /// <summary>
    /// Represents a discovered device, containing detailed metadata, endpoint information, and the mechanisms through which the device was identified.
    /// </summary>
    public class DeviceDetails
    {
        /// <summary>
        /// Gets or sets the type of devices like VideoCameraDevice or DataAnalyticsDevice or StorageDevice or ServerDevice or AudioVisualizationDevice.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public DeviceType DeviceType { get; set; }

        /// <summary>
        /// Gets or sets a list of endpoints associated with the discovered device.
        /// </summary>
        public List<EndPoint> EndPoints { get; set; }
        /// <summary>
        /// Gets or sets the hardware information of the device.
        /// </summary>
        public string Hardware { get; set; }
        /// <summary>
        /// Gets or sets the manufacturer name of the device.
        /// </summary>
        public string Manufacturer { get; set; }
        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets a list of scopes that define the device capabilities.
        /// </summary>
        public List<string> Scopes { get; set; }
        /// <summary>
        /// Gets or sets the unique UUID of the device.
        /// </summary>
        public string Uuid { get; set; }
    }

    /// <summary>
    /// Represents NVR providers capabilities. Used in synchronizer setting.
    /// </summary>
    public class NVRProviders
    {
        /// <summary>
        /// Gets or sets an array of provider capabilities.
        /// </summary>
        public string[] Capabilities { get; set; }
        /// <summary>
        /// Gets or sets the Id of the NVR provider.
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Gets or sets the name of the NVR provider.
        /// </summary>
        public string? Name { get; set; }
    }

    /// <summary>
    /// Represents information about a discovered device, providing both the device details and metadata about how it was discovered.
    /// </summary>
    public class DiscoveredDeviceInfo
    {
        /// <summary>
        /// Gets or sets the detailed metadata and endpoints information of the discovered device.
        /// </summary>
        [JsonProperty("Device")]
        public DeviceDetails DeviceDetails { get; set; }

        /// <summary>
        /// Gets or sets the method or metadata describing how the device was discovered.
        /// </summary>
        public List<string> DiscoveredBy { get; set; }
    }

    /// <summary>
    /// Represents the request model for creating a server, used to register a new NVR device.
    /// </summary>
    public class ManualDeviceCreation
    {
        /// <summary>
        /// Gets or Sets the identifier of the NVR provider.
        /// </summary>
        public Guid? ProviderId { get; set; }
        /// <summary>
        /// Gets or Sets the EndPoint configuration for the Master Network Interface of a device.
        /// </summary>
        public EndPoint EndPoint { get; set; }
        /// <summary>
        /// Gets or Sets the username and password details used to authenticate a device (such as a camera or NVR) during registration or synchronization.
        /// </summary>
        public Credentials Credentials { get; set; }
        /// <summary>
        /// Gets or sets a boolean value determining whether to enable synchronization of the server.
        /// </summary>
        public bool SyncSetting { get; set; }
    }

    /// <summary>
    /// Represents the request model for creating a server, used to register a new NVR device.
    /// </summary>
    public class GenericDeviceCreation : ManualDeviceCreation
    {
        /// <summary>
        /// Gets or Sets an array of generic device endpoints including generic video URLs.
        /// </summary>
        public List<GenericSource> GenericVideoSources { get; set; }
        /// <summary>
        /// Gets or Sets an array of generic audio endpoints including generic audio URLs.
        /// </summary>
        public List<GenericSource> GenericAudioSources { get; set;}
    }
    /// <summary>
    /// Represents the URIs configuration for generic video source or audio sources.
    /// </summary>
    public class GenericSource
    { 
        /// <summary>
        /// Gets or Sets the list of generic URIs.
        /// </summary>
        public List<string> StreamsUri { get; set; }
    }
    /// <summary>
    /// Request body for registering a mobile device. Through GenericDeviceCreation and
    /// ManualDeviceCreation it also carries ProviderId, EndPoint, Credentials, SyncSetting and the
    /// generic video and audio source lists. The property names below are used as the JSON keys, so
    /// renaming one changes what the server receives.
    /// </summary>
    public class MobileDeviceCreation : GenericDeviceCreation
    {
        /// <summary>
        /// Gets or Sets the Name of the Mobile device 
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or Sets the Mobile unique Id.
        /// </summary>
        public string MobileUniniqueId { get;set; }
    }

    /// <summary>
    /// Represents the response model for server creation operation.
    /// </summary>
    public class CreateServerRespModel : Models.App.ErrorModel
    {
        /// <summary>
        /// Gets or sets the unique Id of the NVR.
        /// </summary>
        public Guid Id { get; set; }
    }

    /// <summary>
    /// Represents a bulk operation model, containing its ID and list of requests.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BulkOperation<T> where T : BulkRequest
    {
        /// <summary>
        /// Gets or sets the ID of the bulk operation.
        /// </summary>
        public Guid BulkId { get; set; }

        /// <summary>
        /// Gets or sets the list of requests to be processed as a bulk operation.
        /// </summary>
        public List<T> Requests { get; set; }
    }
    /// <summary>
    /// Represents a base bulk request, containing a unique ID.
    /// </summary>
    public class BulkRequest
    {
        /// <summary>
        /// Gets or sets the ID of bulk request.
        /// </summary>
        public Guid RequestId { get; set; }
    }

    /// <summary>
    /// Represents the configuration of a server to be created.
    /// </summary>
    public class ServerCreationModel
    {
        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the vendor of the server.
        /// </summary>
        public string Vendor { get; set; }
        /// <summary>
        /// Gets or sets the UUID reported when the server was discovered.
        /// </summary>
        public string DiscoveryUuid { get; set; }
        /// <summary>
        /// Gets or sets the endpoints of the server.
        /// </summary>
        public EndPoint[] EndPoints { get; set; }
        /// <summary>
        /// Gets or sets the credentials used to authenticate the server.
        /// </summary>
        public Credentials Credentials { get; set; }
        /// <summary>
        /// Gets or sets the identifier of the NVR provider.
        /// </summary>
        public Guid? ProviderId { get; set; }
        /// <summary>
        /// Gets or sets additional data of the server.
        /// </summary>
        public string Data { get; set; }
        /// <summary>
        /// Gets or sets a boolean value determining whether to enable synchronization of the server.
        /// </summary>
        public bool SyncSetting { get; set; }
    }

    /// <summary>
    /// Represents a request model for adding a server through a bulk operation.
    /// </summary>
    public class AddServerBulkRequest : BulkRequest
    {
        /// <summary>
        /// Gets or sets the device creation model containing server configuration.
        /// </summary>
        public ServerCreationModel device { get; set; }
    }
    /// <summary>
    /// Represents details of a bulk Delete operation for a server within bulk request process.
    /// </summary>
    public class DeleteServerBulkRequest : BulkRequest
    {
        /// <summary>
        /// Gets or sets the identifier of the target to delete.
        /// </summary>
        public Guid TargetId { get; set; }
    }
    /// <summary>
    /// Represents the details needed for a bulk Move Server operation.
    /// </summary>
    public class MoveDeviceBulkRequest : BulkRequest
    {
        /// <summary>
        /// Gets or sets the Id of the device to be moved.
        /// </summary>
        public Guid DeviceId { get; set; }
        /// <summary>
        /// Gets or sets the Id of the destination NVR. The device will be moved to this NVR.
        /// </summary>
        public Guid TargetNvrId { get; set; }
    }
    /// <summary>
    /// Represents a model for managing the default server password.
    /// </summary>
    public class DefaultPasswordRequest
    {
        /// <summary>
        /// Gets or sets a value indicating the generic password for the server in string format.
        /// </summary>
        public string Password { get; set; }
    }

    /// <summary>
    /// Represents a model for changing the server credentials.
    /// </summary>
    public class ChangeCredentialReqModel
    {
        /// <summary>
        /// Gets or Sets the username and password details used to authenticate a device (such as a camera or NVR) during registration or synchronization.
        /// </summary>
        public Credentials Credentials { get; set; }
    }

    /// <summary>
    /// Represents a model for updating a device.
    /// </summary>
    public class UpdateDeivceReqModel : ManualDeviceCreation
    {
        /// <summary>
        /// Gets or Sets the identifier of the device.
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Gets or Sets the name of the device.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or Sets the overlay setting of the device.
        /// </summary>
        public OverlaySetting OverlaySetting { get; set; }
    }

    /// <summary>
    /// Represents a model for updating the URI of a stream.
    /// </summary>
    public class UpdateStreamModel
    {
        /// <summary>
        /// Gets or Sets the identifier of the stream.
        /// </summary>
        public Guid StreamId { get; set; }
        /// <summary>
        /// Gets or Sets the URI of the stream.
        /// </summary>
        public string Uri { get; set; }
    }

    /// <summary>
    /// Represents a model for getting the device details.
    /// </summary>
    public class DeviceInfo : UpdateDeivceReqModel
    {
        /// <summary>
        /// Gets or Sets the external event linstener id.
        /// </summary>
        public object? ExternalEventListenerId { get; set; }
        /// <summary>
        /// If MAC address is not reported, this property will be null.
        /// </summary>
        public string MacAddress { get; set; }
        /// <summary>
        /// Gets or sets the status. Possible values: Ready, Connected, Maintenance, ConnectError, Reconnecting.
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Gets or Sets the Resource Model.
        /// </summary>
        public string Model { get; set; }
        /// <summary>
        /// Gets or Sets the NvrId.
        /// </summary>
        public Guid NvrId { get; set; }
        /// <summary>
        /// Gets or Sets the ParentId.
        /// </summary>
        public string ParentId { get; set; }
        /// <summary>
        /// Gets or Sets the Partner Id.
        /// </summary>
        public string PartnerId { get; set; }
        /// <summary>
        /// Gets or Sets the TypeId of the partner.
        /// </summary>
        public string PartnerTypeId { get; set; }
        /// <summary>
        /// Gets or Sets the Properties.
        /// </summary>
        public string[] Properties { get; set; }
        /// <summary>
        /// Gets or Sets the RedundantType of the resource.
        /// RedundantType: NA means this resource can be used for RESTful communication for VX;
        /// RedundantType: none means this resource does not support RESTful communication for VX;
        /// RedundantType: Master means this resource cannot receive RESTful request for VX; it will check if backup is available and direct request to backup instance;
        /// RedundantType: Backup means this resource supports receiving RESTful request for VX.
        /// </summary>
        public string RedundantType { get; set; }
        /// <summary>
        /// Gets or Sets the server sub type.
        /// </summary>
        public string ServerSubType { get; set; }
        /// <summary>
        /// Gets or Sets the server type.
        /// </summary>
        public string ServerType { get; set; }
        /// <summary>
        /// Gets or Sets the server unique Id.
        /// </summary>
        public string SystemUniqueId { get; set; }
        /// <summary>
        /// Gets or Sets the vendor of the device.
        /// </summary>
        public string Vendor { get; set; }
        /// <summary>
        /// Gets or Sets the version of the device.
        /// </summary>
        public string Version { get; set; }
    }
    /// <summary>
    /// Represents the network interface settings for a network interface device.
    /// </summary>
    public class NetworkInterface
    {
        /// <summary>
        /// Get or Sets the name of the network interface.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        /// <summary>
        /// Gets or Sets the boolean value whether to Enable or Disable the Network Interface. It can also be updated.
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// Gets or Sets the ID of the Network Interface.
        /// </summary>
        public string NetworkInterfaceId { get; set; }
        /// <summary>
        /// Gets or Sets the MACAddress of the Netwwork Interface.
        /// </summary>

        public string MacAddress { get; set; }
        /// <summary>
        /// Gets or Sets the name of the host.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string HostName { get; set; }
        /// <summary>
        /// Gets or Sets the IPv4 Configuration of the Network Interface.
        /// </summary>
        public IpConfigV4 IPv4 { get; set; }
        /// <summary>
        /// Gets or Sets the IPv6 Configuration of the Network Interface.
        /// </summary>
        public IpConfigV6 IPv6 { get; set; }
    }
    /// <summary>
    /// Represents the Mobile Device IP Configuration details of the device.
    /// </summary>
    public class IpConfig
    {
        /// <summary>
        /// Gets or Sets the boolean value whether to enable or disable the IP Address.
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// Gets or Sets array of IP address. 
        /// </summary>
        public IP[] Addresses { get; set; }
        /// <summary>
        /// Gets or Sets the array of strings that have the address of the routers on the network.
        /// </summary>
        public string[] DefaultGateways { get; set; }
        /// <summary>
        /// Gets or Sets the array of DNS server addresses.
        /// </summary>
        public string[] DNSAddresses { get; set; }
        /// <summary>
        /// Gets or Sets the boolean value whether the topmost DHCP client DNS settings should be used as primary and secondary DNS server. If the topmost DHCP client uses Statefull IPv6 (DHCPv6) then both statefull IPv6 (DHCPv6) and stateless IPv6 (Router Advertisement) DNS servers are considered, with the statefull IPv6 (DHCPv6) server address taking precedence.
        /// </summary>
        public bool DnsFromDhcp { get; set; }
    }
    /// <summary>
    /// Represents the IPV4 Configuration details of a device.
    /// </summary>
    public class IpConfigV4 : IpConfig
    {
        /// <summary>
        /// Gets or Sets the boolean value whether to enable or disable the DHCP Address.
        /// </summary>
        public bool DHCP { get; set; }
    }
    /// <summary>
    /// Represents the IPV6 Configuration details of a device.
    /// </summary>
    public class IpConfigV6 : IpConfig
    {
        /// <summary>
        /// Gets or Sets the IPV6 mode of DHCP. 
        /// 
        /// </summary>
        public IPv6DHCPMode IPv6DhcpMode { get; set; }
        /// <summary>
        /// Gets or Sets an array of IP Addresses.
        /// </summary>
        public IP[] LinkLocal { get; set; }
        /// <summary>
        /// Gets or Sets the boolean value whether to enable or disable the Accept Router Advertisement.
        /// </summary>
        public bool AcceptRouterAdvertisement { get; set; }
    }
    /// <summary>
    /// Represents the IP and CIDR information.
    /// </summary>
    public class IP
    {
        /// <summary>
        /// Gets or Sets the IP address of a device.
        /// </summary>
        public string IPAddress { get; set; }
        /// <summary>
        /// Gets or Sets the CIDR of a device IP address.
        /// </summary>
        public int SubnetBits { get; set; }
    }

    /// <summary>
    /// Represents the event modes configured on an device. The data is based on ONVIF RuleEngine Module.
    /// </summary>
    public class DeviceEventModes
    {
        /// <summary>
        /// Gets or Sets the event mode.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public EventModes Mode { get; set; }
    }

    /// <summary>
    /// Represents the extra capabilities of the device.
    /// </summary>
    public class DeviceExtraCapabilities
    {
        /// <summary>
        /// Gets or Sets the list of SeriveVersions of the device.
        /// </summary>
        public List<ServiceVersion> ServiceVersions { get; set; }
    }

    /// <summary>
    /// Represents the information about the ONVIF Version.
    /// </summary>
    public class OnvifVersion
    {
        /// <summary>
        /// Gets or Sets the prefferred version that starts with "ONVIF-" followed by major and minor numbers.
        /// </summary>
        public ServiceVersion PreferredServiceVersion { get; set; }
    }
    /// <summary>
    /// Represents the reponse of bulk operation.
    /// </summary>
    public class BulkReqResponse
    {
        /// <summary>
        /// Gets or Sets the error response of a resource.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or Sets the unique identifier of a resource.
        /// </summary>
        public Guid Data { get; set; }
    }

    /// <summary>
    /// Represents a notification model for an Internet Gateway, containing its name and associated data.
    /// </summary>
    public class InternetGatewayNotifModel
    {
        /// <summary>
        /// Gets or sets the name of the Internet Gateway.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the data associated with the Internet Gateway, including its endpoints, vendor, version, name, and ID.
        /// </summary>
        public InternetGatewayModel Data { get; set; }
    }
    /// <summary>
    /// Represents the full data model for an Internet Gateway, including its endpoint, vendor, version, name, and unique ID.
    /// </summary>
    public class InternetGatewayModel
    {
        /// <summary>
        /// Gets or sets the network endpoint information (IP, port) of the gateway.
        /// </summary>
        public EndPoint EndPoint { get; set; }
        /// <summary>
        /// Gets or sets the vendor or manufacturer of the gateway device.
        /// </summary>
        public string Vendor { get; set; }
        /// <summary>
        /// Gets or sets the firmware or software version of the gateway device.
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Gets or sets the name of the gateway.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the unique ID assigned to the Internet Gateway.
        /// </summary>
        public Guid Id { get; set; }
    }

    /// <summary>
    /// Represents the data model used when saving or updating an Internet Gateway, 
    /// including its endpoint information and friendly name.
    /// </summary>
    public class GatewaySaveModel
    {
        /// <summary>
        /// Gets or sets the network endpoint information of the gateway (e.g., IP address and port).
        /// </summary>
        public EndPoint EndPoint { get; set; }

        /// <summary>
        /// Gets or sets the friendly name assigned to the gateway.
        /// </summary>
        public string Name { get; set; }
    }
    /// <summary>
    /// Represents a request model for adding one or more Internet Gateways to the system.
    /// </summary>
    public class AddGatewaysModel
    {
        /// <summary>
        /// Gets or sets the list of endpoint configurations (IP and port) for the gateways being added.
        /// </summary>
        public List<EndPoint> EndPoints { get; set; }
        /// <summary>
        /// Gets or sets the friendly name associated with the group of added gateways.
        /// </summary>
        public string Name { get; set; }
    }
    /// <summary>
    /// Represents a base protocol configuration model containing port information.
    /// </summary>
    public class Protocol
    {
        /// <summary>
        /// Gets or sets the TCP port number used for the protocol communication.
        /// </summary>
        public int Port { get; set;}
    }
    /// <summary>
    /// Represents the HTTPS protocol configuration, including security settings.
    /// </summary>
    public class Https : Protocol
    {
        /// <summary>
        /// Gets or sets the name of the entity to which the HTTPS certificate is issued.  
        /// This is typically displayed when a device fetches a certificate from the Engine.
        /// </summary>
        public string CertificateIssuedTo { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether a self-signed certificate is used for communication. 
        /// Setting this to true will disable the CertificateIssuedTo value.
        /// </summary>
        public bool UseSelfSignedCertificate { get; set; }
    }
    /// <summary>
    /// Represents the gateway configuration, including HTTP, HTTPS, TLS, and streaming protocol settings.
    /// </summary>
    public class GatewaySetting
    {
        /// <summary>
        /// Gets or sets the HTTP protocol configuration (e.g., port settings).
        /// </summary>
        public Protocol Http { get; set; }
        /// <summary>
        /// Gets or sets the HTTPS protocol configuration (e.g., port and certificate settings).
        /// </summary>
        public Https Https { get; set; }
        /// <summary>
        /// Gest or sets the mode of device validation, optionally this property can also be passed in NVR or LPB settings
        /// If LPB mode is on, then the NVR will process the encrypted or unencrypted request based on device certificate configured.
        /// </summary>
        /// <example>
        /// <value>Disabled, LPB, and Standard</value>
        /// </example>
        public string? Mode { get; set; }
        /// <summary>
        /// Gets or sets the streaming protocol configuration, including RTSP settings.
        /// </summary>
        public Streaming Streaming { get; set; }
    }

    /// <summary>
    /// Represents the streaming protocol configuration, primarily for RTSP streaming settings.
    /// </summary>
    public class Streaming
    {
        /// <summary>
        /// Gets or sets the RTSP streaming protocol configuration, including port information.
        /// </summary>
        public Protocol Rtsp { get; set; }
    }

    /// <summary>
    /// Represents a numeric ID model containing a name, resource identifier, and shortcut number.
    /// </summary>
    public class NumericIdModel
    {
        /// <summary>
        /// Gets or Sets the numeric ID name.
        /// </summary>
        public string? name { get; set; }
        /// <summary>
        /// Gets or Sets the ResourceId to which the numeric id associated. 
        /// </summary>
        public string? ResourceId { get; set; }
        /// <summary>
        /// Gets or Sets the shortcut number.
        /// </summary>
        public string? ShortcutNumber { get; set;}
    }

    /// <summary>
    /// Represents the data model for defining filtering time period and profile rules for bookmarks, video records (recordings) and clips.
    /// This data is defined under <code>RecordingSetting</code> property.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Gets or Sets the KeyFrame filter of the recording settings of a video resource.
        /// </summary>
        public object? KeyFrameFilter { get; set; }
        /// <summary>
        /// Gets or Sets the Boost Keyframe filter setting for a video resource.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public object? BoostKeyFrameFilter { get; set; }

        /// <summary>
        /// Gets or Sets the boost profile id that overtakes the rule for recording mode, typically due to an event triggered.
        /// </summary>
        /// <example>
        /// 47028cf5-b4cd-4958-ab62-00d95ebf05aa
        /// A76A0533-DB62-470F-ADC7-E6F74FE72D2E
        /// </example>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? BoostProfileId { get; set; }

        ///<remarks>
        /// Recording profiles should be supported by NVR and retrieved from there. Profile Id is resolved against the NVR, and profile contains metadata such as frame rate, resolution, codec, FourCC.
        ///</remarks>
        /// <summary>
        /// Gets or Sets the profile identifier actually applied to the recording. 
        /// </summary>
        /// <example>
        /// 47028cf5-b4cd-4958-ab62-00d95ebf05aa
        /// A76A0533-DB62-470F-ADC7-E6F74FE72D2E
        /// </example>
        public string? ProfileId { get; set; }
        /// <summary>
        /// Gets or Sets the duration of post-event recording in the time span format (hh:mm:ss).
        /// </summary>
        /// <example>
        /// 00:10:00
        /// </example>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? PostAlarm { get; set; }

        /// <summary>
        /// Gets or Sets the duration of pre-event recording in the time span format (hh:mm:ss).
        /// </summary>
        /// <example>
        /// 00:10:00
        /// </example>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? PreAlarm { get; set; }
    }

    /// <summary>
    /// Represents the event based condition held by a recording plan.
    /// </summary>
    public class EventCondition
    {
        /// <summary>
        /// Gets or Sets the event state that will qualify the record plan. If multiple states present, it will be treated as "OR" by algorithm.
        /// </summary>
        /// <example>
        /// Active, Inactive, Warning, StateChanged, StateCyclic
        /// </example>
        [JsonConverter(typeof(StringEnumConverter))]
        public Enums.EventState EventState { get; set; }

        /// <summary>
        /// Gets or Sets the event type that will qualify the record plan.
        /// </summary>
        /// <example>
        /// Device, Hardware, InputState, Layout, Map, NVR, Output, PTZ, Periodic, Rule, Search, ServerEvent, Settings, User, Video, Freemium
        /// </example>
        [JsonConverter(typeof(StringEnumConverter))]
        public Enums.EventType EventType { get; set; }
        
        /// <summary>
        /// Gets or Sets the Source device Id, there are schedule or events that are not attached to any specific source device.
        /// If SourceId is empty, then the parameter will not be  added to the schedule url
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? SourceId { get; set; }

        /// <summary>
        /// Gets or Sets the source type that will qualify the record plan.
        /// </summary>
        /// <example>
        /// Device, InputPort, Layout, NVR, OutputPort, Rule, Video, View
        /// </example>
        [JsonConverter(typeof(StringEnumConverter))]
        public Enums.SourceType SourceType { get; set; }
      
        /// <summary>
        /// Gets or sets XML string with parameters of selected event. If Extra Data field in event contains XML string then we record this field. 
        /// ExtraDataXml – Parameter that identifies specific selected events through event filter. 
        /// For example, for Periodic event type combined with Event Filter feature, it will contain an XML string with configured event parameters.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? ExtraDataXml { get; set; }
    }

    /// <summary>
    /// Represents the schedule configuration model held by bookmark, video record (recording) and clip settings.
    /// </summary>
    public class Plan
    {
        /// <summary>
        /// Gets or Sets an array of event-based conditions that determine a recording plan for bookmark, video record (recording) and clip settings.
        /// </summary>
        /// <example>
        /// [
        ///       {
        ///         "EventState": "Inactive",
        ///         "EventType": "Device",
        ///         "SourceId": "2dc7e6b2-9a14-44d0-9aad-7ff5a392fcb9",
        ///         "SourceType": "Device"
        ///       },
        ///       {
        ///         "EventState": "Inactive",
        ///         "EventType": "Device",
        ///         "SourceId": "50b1d50c-edc1-47ac-97a2-5ff8b216e9f7",
        ///         "SourceType": "Device"
        ///       }
        ///     ]
        /// </example>
        public List<EventCondition>? EventRecordingConditions { get; set; }

        /// <summary>
        /// Gets or Sets the order of plan in a media schedule.
        /// </summary>
        public int Order { get; set;}

        /// <summary>
        /// Gets or Sets the Schedule Id.
        /// </summary>
        /// <example>
        /// "ScheduleId": "bd36e689-103a-455e-b843-cdcedbf1b033",
        /// </example>
        public string ScheduleId { get; set; }

        /// <summary>
        /// Gets or Sets the setting details of the schedule including the record mode and recording preferences.
        /// </summary>
        public Settings Settings { get; set; }
    }
    /// <summary>
    /// Represents the recording settings configured on a video source.
    /// </summary>
    public class RecordingSetting
    {
        /// <summary>
        /// Get or Sets a value determining the status of the recording mode applied to a video source.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the resource should use the 24/7 recording scheme.
        /// <example>
        /// <value>true</value> -- always record.
        /// <value>false</value> -- do not use it.
        /// </example>
        /// </summary>
        public bool IsTwentyFourSeven { get; set; }
        
        /// <summary>
        /// Gets or Sets the maximum number of days to keep video data.
        /// </summary>
        /// <example>
        /// <value>30</value> -- record for 30 days and automatically purge content only beyond 30 days.
        /// </example>
        public string? MaxRetention { get; set; }

        /// <summary>
        /// Gets or Sets the list of event-based, scheduled or 24/7 recording mode plans.
        /// The <code>Plan</code> determines how recording media will respond to events or schedules.
        /// </summary>
        public List<Plan>? Plans { get; set; }

        /// <summary>
        /// Gets or Sets the recording preferences like PTZ preset, rest setting,event filter applied to a video resource.
        /// </summary>
        [JsonProperty("ptzPreset")]
        public object? PtzPreset { get; set; }

        /// <summary>
        /// Gets or sets the legacy schedule behavior type applied to a video source.
        /// </summary>
        /// <example>
        /// null
        /// </example>
        public object? RestTimeSettings { get; set; }

        /// <summary>
        /// Gets or Sets the Source Id the record mode is linked when an event is triggered.
        /// </summary>
        public string SourceId { get; set; }
    }

    /// <summary>
    /// Represents media schedule settings, determining the mode to process recording plans using its <code>Data</code> model.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Gets or Sets the record setting applied to a video source.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public RecordingType Type { get; set; }
        
        /// <summary>
        /// Gets or Sets the data linked to a recording plan of a video source.
        /// </summary>
        public Data Data { get; set; }
    }

    /// <summary>
    /// Represents the system-wide default configuration for NVR settings including security and streaming protocol.
    /// </summary>
    public class SystemDefaultSettings
    {
        /// <summary>
        /// Gets or Sets the network mode settings.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public NetworkModes NetworkMode { get; set; }
        /// <summary>
        /// Gets or Sets the security mode settings.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SecurityModes SecurityMode { get; set; }
        /// <summary>
        /// Gets or sets the streaming protocol settings.
        /// </summary>
        public StreamingProtocolInfo Streaming { get; set; }
        /// <summary>
        /// Gets or sets the vax settings.
        /// </summary>
        public VaxInfo Vax { get; set; }
    }
}
