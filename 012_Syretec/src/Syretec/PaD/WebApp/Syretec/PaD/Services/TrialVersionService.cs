/*
 * Applies trial-version limits to external ports and their clients, counting only ports whose
 * client type is outside a fixed exempt set. CanAddPort and CanAddClient check live storage before
 * an addition. EnforceConstraints trims a snapshot to the same caps and returns it ordered by port
 * number.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Syretec.PaD.WebApp.Syretec.PaD.Services;

public class TrialVersionService : ITrialVersionService
{
    private readonly global::Syretec.PaD.Repository.IDataStorage _dataStorage;

    private readonly byte _trialVersionMaxPorts;

    private readonly ushort _trialVersionMaxClients;

    
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public TrialVersionService(global::Syretec.PaD.Repository.IDataStorage dataStorage, byte trialVersionMaxPorts, ushort trialVersionMaxClients)
{
    global::Syretec.PaD.Repository.IDataStorage dataStorage2 = dataStorage;
    if (dataStorage2 == null)
    {
        throw new System.ArgumentNullException("dataStorage");
    }
    _dataStorage = dataStorage2;
    _trialVersionMaxPorts = trialVersionMaxPorts;
    _trialVersionMaxClients = trialVersionMaxClients;
}

/// <summary>
/// Returns false for the six listed client types, which are exempt from the trial limits, and true
/// for every other type.
/// </summary>
private static bool IsCountedClientType(global::Syretec.ServerRouter.Description.R2ClientType clientType)
{
    if (clientType == global::Syretec.ServerRouter.Description.R2ClientType.МЕРКУРИЙ228 || clientType == global::Syretec.ServerRouter.Description.R2ClientType.R2 || clientType == global::Syretec.ServerRouter.Description.R2ClientType.MercuryNBIOT || clientType == global::Syretec.ServerRouter.Description.R2ClientType.МЕРКУРИЙGPRS || clientType == global::Syretec.ServerRouter.Description.R2ClientType.M250Old || clientType == global::Syretec.ServerRouter.Description.R2ClientType.MercuryGPRS2SIM)
    {
        return false;
    }
    return true;
}

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public bool CanAddPort(global::Syretec.ServerRouter.Description.R2ClientType clientType)
{
    if (IsCountedClientType(clientType))
    {
        // The comparison is strict: with a cap of 2 and two counted ports already stored, a third
        // counted port is refused.
        return _dataStorage.ExternalPorts.Count(port => IsCountedClientType(port.ClientType)) < _trialVersionMaxPorts;
    }
    return true;
}

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public bool CanAddClient(global::Syretec.PaD.Domain.ExternalPort port)
{
    if (IsCountedClientType(port.ClientType))
    {
        // Clients are summed across all counted ports, not just the target port; with a cap of 10
        // and ports holding 4 and 6 clients, no further client is allowed.
        return (from existingPort in _dataStorage.ExternalPorts
            where IsCountedClientType(existingPort.ClientType)
            select existingPort).Select((global::Syretec.PaD.Domain.ExternalPort existingPort) => existingPort.Clients.Count)
            .Sum() < _trialVersionMaxClients;
    }
    return true;
}

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public global::Syretec.PaD.Repository.DataSnapshot EnforceConstraints(global::Syretec.PaD.Repository.DataSnapshot snapshot)
{
    global::Syretec.PaD.Repository.ExternalPortRow[] uncountedPorts = snapshot.ExternalPorts.Where(port => !IsCountedClientType(port.ClientType)).ToArray();
    // Counted ports beyond the cap are dropped, keeping the first ones in snapshot order, while
    // every uncounted port is kept.
    List<global::Syretec.PaD.Repository.ExternalPortRow> countedPorts = snapshot.ExternalPorts.Where(port => IsCountedClientType(port.ClientType)).Take(_trialVersionMaxPorts).ToList();
    int maxClients = _trialVersionMaxClients;
    int clientCount = 0;
    List<global::Syretec.PaD.Repository.ExternalPortRow>.Enumerator enumerator = countedPorts.GetEnumerator();
    try
    {
        while (enumerator.MoveNext())
        {
            global::Syretec.PaD.Repository.ExternalPortRow current = enumerator.Current;
            int remaining = maxClients - clientCount;
            if (remaining < 0)
            {
                remaining = 0;
            }
            // Each port keeps only as many clients as the remaining budget allows; with a cap of 5
            // and ports of 3 and 4 clients, the second port keeps 2 and any later port keeps none.
            if (current.Clients.Count > remaining)
            {
                current.Clients = current.Clients.Take(remaining).ToList();
            }
            clientCount += current.Clients.Count;
        }
    }
    finally
    {
        enumerator.Dispose();
    }
    countedPorts.AddRange(uncountedPorts);
    // Uncounted ports were appended after the counted ones, so sorting by port number gives a
    // single ordering; the snapshot is changed in place and also returned.
    snapshot.ExternalPorts = countedPorts.OrderBy(port => port.PortNumber)
        .ToList();
    return snapshot;
}
}
