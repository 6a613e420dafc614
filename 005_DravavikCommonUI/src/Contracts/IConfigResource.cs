/*
 * Disposable configuration resource that joins the monitoring and Vmdc resource contracts with a
 * model, a header flag, meta info and a change notifier.
 */
using System;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;

namespace Dravavik.Common.UI.Contracts;

public interface IConfigResource: IMonitoringResource, IDisposable, IVmdcResource
{
    ResourceModel ResourceModel { get; set; }
    bool ShowCustomHeader { get; set; }
    object MetaInfo { get; set; }
    IChangeNotifier ChangeNotifier { get; }
}
