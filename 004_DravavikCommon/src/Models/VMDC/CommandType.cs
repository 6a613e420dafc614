/*
 * Message kinds of VMDC commands; Notification is 0 and so the default.
 */
namespace Dravavik.Common.Models.VMDC;

public enum CommandType
{
    Notification,
    Command,
    NotificationRequest,
    NotificationResponse,
    Reply,
    Data,
    Request,
    Response,
    Broadcast,
    Direct,
    State,
    Update
}
