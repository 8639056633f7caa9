/*
 * Wraps another state and forwards its name, reason, data and load-exception flag, but reports
 * itself as not final so Hangfire sets no expiration timeout on the job.
 */
using Hangfire.States;

using System;
using System.Collections.Generic;

namespace Extensions.Hangfire.States;

public class NoExpireFinalState : IState
{
    private readonly IState _state;

    public NoExpireFinalState(IState state)
    {
        if(state is null) throw new ArgumentNullException(nameof(state));
        _state = state;
    }

    public Dictionary<string, string> SerializeData()
    {
        return _state.SerializeData();
    }

    public string Name => _state.Name;

    public string Reason => _state.Reason;

    public bool IsFinal => false;

    public bool IgnoreJobLoadException => _state.IgnoreJobLoadException;
}
